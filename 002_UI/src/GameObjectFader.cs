/*
 * Fades an object and its children by darkening their materials: the fade value scales each tint
 * colour, and a lower fade pulls metallic toward 0 and smoothness toward 1. ComputeMaterials
 * gathers custom, mesh and particle materials and keeps a copy of each as the reference. Show and
 * Hide only set a target. Update waits out the delay, moves a timer between 0 and displayDuration,
 * and passes the ratio to SetFade until an end is reached. OnDestroy resets the materials to full
 * fade.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectFader : MonoBehaviour
{
    [SerializeField]
    private bool display = true;
    [SerializeField]
    public float displayDuration = 2.0f;
    [SerializeField]
    public float delayDisplayDuration;

    private bool internalDisplay = true;

    private float timeDisplayDuration;
    private float timeDelayDisplayDuration;

    private List<Material> originalMaterials = new List<Material>();
    private List<Material> materials = new List<Material>();
    private List<Material> customMaterials = new List<Material>();

    private bool transitionDoned = false;

    private void Start()
    {
        // The timer starts at the end that matches the initial state, so an object that begins
        // hidden snaps to fade 0 on its first Update instead of fading out.
        this.timeDisplayDuration = (this.display) ? this.displayDuration : 0.0f;

        this.ComputeMaterials();
    }

    public void Show()
    {
        this.display = true;
    }

    public void Hide()
    {
        this.display = false;
    }

    public void AddCustomFadeElement(Material material)
    {
        customMaterials.Add(material);
        this.ComputeMaterials();
    }

    public float GetFade()
    {
        // Returns the timer as a share of the duration: 0.5 s of a 2 s duration gives 0.25. With a
        // zero duration the result is 1 when shown and 0 when hidden.
        if (displayDuration != 0.0f) {
            return timeDisplayDuration / displayDuration;
        }
        return display ? 1 : 0;
    }

    #region PRIVATE_METHODS

    private void ComputeMaterials()
    {
        // Both lists must keep the same length and order, because SetFade pairs them by index. The
        // copies are made from each material's current values, and those values become the
        // reference.
        materials.Clear();
        originalMaterials.Clear();

        for(int i = 0; i < customMaterials.Count; ++i) {
            if(customMaterials[i] == null) {
                continue;
            }

            materials.Add(customMaterials[i]);
        }

        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            if (meshRenderers[i].sharedMaterial == null)
            {
                continue;
            }

            materials.Add(meshRenderers[i].sharedMaterial);
        }

        ParticleSystemRenderer[] particleSystemRenderers = GetComponentsInChildren<ParticleSystemRenderer>();
        for (int i = 0; i < particleSystemRenderers.Length; i++)
        {
            if (particleSystemRenderers[i].material == null)
            {
                continue;
            }

            materials.Add(particleSystemRenderers[i].material);
        }

        for (int i = 0; i < materials.Count; ++i)
        {
            Material m = new Material(materials[i]);
            originalMaterials.Add(m);
        }
    }


    private void ApplyColorMaterial(Material material, Color color)
    {
        // Only the first of _Tint, _Color and _TintColor that the shader has is set. A material
        // with none of them keeps its colour.
        if (material.HasProperty("_Tint"))
        {
            material.SetColor("_Tint", color);
        }
        else if (material.HasProperty("_Color"))
        {
            material.SetColor("_Color", color);
        }
        else if (material.HasProperty("_TintColor"))
        {
            material.SetColor("_TintColor", color);
        }
    }

    private void LerpProperty(Material original, Material material, string property, float value, float intensity)
    {
        if (original.HasProperty(property))
        {
            material.SetFloat(property, Mathf.Lerp(original.GetFloat(property), value, intensity));
        }
    }

    private Color GetColorMaterial(in Material material)
    {
        if (material.HasProperty("_Tint"))
        {
            return material.GetColor("_Tint");
        }
        else if (material.HasProperty("_Color"))
        {
            return material.GetColor("_Color");
        }
        else if (material.HasProperty("_TintColor"))
        {
            return material.GetColor("_TintColor");
        }
        return Color.cyan;
    }

    private void SetFade(float fade)
    {
        for (int i = 0; i < this.materials.Count; ++i)
        {
            Material material = this.materials[i];
            Material materialOriginal = this.originalMaterials[i];
            // The colour, alpha included, is multiplied by fade: at 0.5, (1, 0.8, 0.6, 1) becomes
            // (0.5, 0.4, 0.3, 0.5).
            this.ApplyColorMaterial(material, this.GetColorMaterial(materialOriginal) * fade);
            // At fade 1 the lerp weight is 0, so metallic and smoothness return to their original
            // values.
            this.LerpProperty(this.originalMaterials[i], this.materials[i], "_Metallic", 0, 1.0f - fade);
            this.LerpProperty(this.originalMaterials[i], this.materials[i], "_Smoothness", 1, 1.0f - fade);
        }
    }

    #endregion PRIVATE_METHODS

    // Update is called once per frame
    private void Update()
    {
        if (this.internalDisplay != this.display) {
            this.internalDisplay = this.display;
            this.transitionDoned = false;
            this.timeDelayDisplayDuration = 0.0f;
        }
        if (transitionDoned) {
            return;
        }

        this.timeDelayDisplayDuration += Time.deltaTime;
        // The delay counts only from the last toggle. With a 1 s delay and a 2 s duration, Hide
        // keeps full fade for 1 s and reaches 0 after 3 s.
        if (this.timeDelayDisplayDuration >= delayDisplayDuration) {
            this.timeDisplayDuration += ((this.display ? 1 : -1) * Time.deltaTime);
            this.timeDisplayDuration = Mathf.Clamp(this.timeDisplayDuration, 0.0f, this.displayDuration);
        }

        // Modify the opacity according to the lerp
        SetFade(displayDuration == 0.0f ? (display ? 1 : 0) : this.timeDisplayDuration / this.displayDuration);

        // The exact comparisons work because Clamp returns the bound itself. With displayDuration
        // 0, the first update already ends the transition.
        if ((this.timeDisplayDuration == 0.0f && !this.display) || (this.display && this.timeDisplayDuration == this.displayDuration)) {
            this.transitionDoned = true;
        }
    }

    private void OnDestroy()
    {
        // Return back to the original state
        this.SetFade(1.0f);
    }
}
