using UnityEngine;
using System;

/// <summary>
/// Extensions utiles pour la gestion des parties du corps (Limb).
/// </summary>
public static class LimbExtensions
{
    /// <summary>
    /// Chemin relatif du sous-dossier contenant les sprites dans le dossier Resources.
    /// </summary>
    public const string SPRITES_FOLDER = "Sprites";

    /// <summary>
    /// Épaisseur du disque utilisé pour visualiser une zone.
    /// </summary>
    private const float GIZMO_DISK_THICKNESS = 0.01f;

    /// <summary>
    /// Vérifie si la partie du corps est une main (gauche, droite ou n'importe quelle main).
    /// </summary>
    public static bool IsHand(this Limb limb)
    {
        return limb == Limb.LeftHand || limb == Limb.RightHand || limb == Limb.AnyHand;
    }

    /// <summary>
    /// Vérifie si la partie du corps est un pied (gauche, droite ou n'importe quel pied).
    /// </summary>
    public static bool IsFoot(this Limb limb)
    {
        return limb == Limb.LeftFoot || limb == Limb.RightFoot || limb == Limb.AnyFoot;
    }

    /// <summary>
    /// Calcule la position basée sur le centre de la caméra, et l'offset
    /// </summary>
    public static Vector3 GetLimbOffset(this Limb limb, Vector3 headsetPosition)
    {
        // Scales the limb offsets by headset height against a 1.5 m reference, so a headset at 1.8
        // m gives ratio 1.2.
        float STANDARD_HEIGHT_FROME_GROUND_METER = 1.5f;
        float ratio = Math.Abs(headsetPosition.y) / STANDARD_HEIGHT_FROME_GROUND_METER;
        float cameraZAxisDistanceFromHeadset = 500f / 1000f;
        // distance arbitraire pour être proche de la caméra ( car objet 2d)

        switch (limb)
        {
            case Limb.LeftHand:
                return headsetPosition + new Vector3(-0.12f * ratio, -0.2f * ratio, cameraZAxisDistanceFromHeadset);
            case Limb.RightHand:
                return headsetPosition + new Vector3(+0.12f * ratio, -0.20f * ratio, cameraZAxisDistanceFromHeadset);
            case Limb.LeftFoot:
                return headsetPosition + new Vector3(-0.08f * ratio, -0.8f * ratio, cameraZAxisDistanceFromHeadset);
            case Limb.RightFoot:
                return headsetPosition + new Vector3(+0.08f * ratio, -0.8f * ratio, cameraZAxisDistanceFromHeadset);
            // The Any* limbs get no offset and sit at the headset position.
            default:
                return headsetPosition;
        }
    }

    /// <summary>
    /// Retourne le prefab correspondant à la partie du corps + au sport donné
    /// </summary>
    public static GameObject GetBallForSport(this Limb limb, Sport sport)
    {
        string sportFolder = sport.GetSportFolder();
        // Loads the prefab named exactly after the enum member, for example "LeftHand", from the
        // sport's Resources folder; it returns null when that prefab is missing.
        return Resources.Load($"{sportFolder}/{Enum.GetName(typeof(Limb), limb)}") as GameObject;
    }

    /// <summary>
    /// Récupère la couleur correspondant à la partie du corps spécifiée.
    /// </summary>
    /// <param name="limb">Partie du corps</param>
    /// <returns>Couleur correspondante</returns>
    public static Color GetColor(this Limb limb)
    {
        switch (limb)
        {
            case Limb.LeftHand:
            case Limb.LeftFoot:
                return new Color(0.8117647f, 0.1921569f, 0.1647059f);
            case Limb.RightHand:
            case Limb.RightFoot:
                return new Color(0.1215686f, 0.6431373f, 0.8705882f);
            case Limb.AnyHand:
            case Limb.AnyFoot:
                return new Color(0.4117647f, 0.6588235f, 0.3098039f);
            default:
                return new Color(0, 0, 0);
        }
    }

    /// <summary>
    /// Récupère le sprite correspondant à la partie du corps spécifiée.
    /// </summary>
    public static Sprite GetSprite(this Limb limb)
    {
        var handTest = Resources.Load<Sprite>("Sprites/hand_left");
        switch (limb)
        {
            case Limb.LeftHand:
                return Resources.Load<Sprite>("Sprites/left_hand");
            case Limb.RightHand:
                return Resources.Load<Sprite>("Sprites/right_hand");
            case Limb.LeftFoot:
                return Resources.Load<Sprite>("Sprites/left_foot");
            case Limb.RightFoot:
                return Resources.Load<Sprite>("Sprites/right_foot");
            case Limb.AnyHand:
                return Resources.Load<Sprite>("Sprites/any_hand");
            case Limb.AnyFoot:
                return Resources.Load<Sprite>("Sprites/any_foot");
            default:
                // Reached for any value outside the six named limbs.
                return Resources.Load<Sprite>("Sprites/hand_right");
        }
    }

    /// <summary>
    /// Dessine une sphère dans la scène pour visualiser la zone de la partie du corps donnée.
    /// </summary>
    /// <param name="position">Position de la zone</param>
    /// <param name="radius">Rayon de la zone</param>
    /// <param name="color">Couleur de la zone</param>
    public static void DrawGizmoDisk(this Vector3 position, float radius, Color color)
    {
        // save gizmo state -- it's sadly a global variable
        var prevMatrix = Gizmos.matrix;
        Gizmos.color = color;
        // Squashes the sphere along z so that it draws as a thin disk.
        Gizmos.matrix = Matrix4x4.TRS(position, Quaternion.identity, new Vector3(1, 1, GIZMO_DISK_THICKNESS));
        Gizmos.DrawSphere(Vector3.zero, radius);
        // restore old gizmo state
        Gizmos.matrix = prevMatrix;
    }
}
