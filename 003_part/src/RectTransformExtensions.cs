using UnityEngine;

/// Méthodes d'extension pour les RectTransform non fournies par Unity.
public static class RectTransformExtensions
{
    /// <summary>
    /// Définit l'offset gauche du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform à modifier.</param>
    /// <param name="left">Distance par rapport à la gauche de son anchor.</param>
    public static void SetLeft(this RectTransform rt, float left)
    {
        // Left and bottom are stored in offsetMin as positive insets from the anchors.
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    /// <summary>
    /// Définit l'offset droit du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform à modifier.</param>
    /// <param name="right">Distance par rapport à la droite de son anchor.</param>
    public static void SetRight(this RectTransform rt, float right)
    {
        // Right and top are stored in offsetMax as negated insets, so a right inset of 10 is
        // stored as offsetMax.x = -10.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    /// <summary>
    /// Définit l'offset du haut du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform à modifier.</param>
    /// <param name="top">Distance par rapport au haut de son anchor.</param>
    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    /// <summary>
    /// Définit l'offset de la base du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform à modifier.</param>
    /// <param name="bottom">Distance par rapport à la base de son anchor.</param>
    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }

    /// <summary>
    /// Récupère l'offset de la gauche du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform dont on veut récupérer l'information.</param>
    /// <returns>Distance par rapport à la gauche de son anchor.</returns>
    public static float GetLeft(this RectTransform rt)
    {
        return rt.offsetMin.x;
    }

    /// <summary>
    /// Récupère l'offset de la droite du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform dont on veut récupérer l'information.</param>
    /// <returns>Distance par rapport à la droite de son anchor.</returns>
    public static float GetRight(this RectTransform rt)
    {
        // The raw offsetMax.x is returned, which is the negative of the value passed to SetRight.
        return rt.offsetMax.x;
    }

    /// <summary>
    /// Récupère l'offset du haut du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform dont on veut récupérer l'information.</param>
    /// <returns>Distance par rapport au haut de son anchor.</returns>
    public static float GetTop(this RectTransform rt)
    {
        // The raw offsetMax.y is returned, which is the negative of the value passed to SetTop.
        return rt.offsetMax.y;
    }

    /// <summary>
    /// Récupère l'offset de la base du RectTransform.
    /// </summary>
    /// <param name="rt">RectTransform dont on veut récupérer l'information.</param>
    /// <returns>Distance par rapport à la base de son anchor.</returns>
    public static float GetBottom(this RectTransform rt)
    {
        return rt.offsetMin.y;
    }
}
