// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element's colour and material, held as values.
// Nothing is drawn. CrossFadeColor/CrossFadeAlpha move `color` to the target over the duration (at once for a zero
// duration or an inactive object), where Unity fades the CanvasRenderer's colour instead.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;

        protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        [System.NonSerialized] Coroutine fade;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material(Shader.Find("UI/Default"));
                    defaultMaterial.name = "Default UI Material";
                }
                return defaultMaterial;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material defaultMaterialForRendering { get { return defaultGraphicMaterial; } }

        // The material set on this graphic, or the shared default UI material.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterialForRendering; }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering { get { return material; } }

        /// <summary>
        /// null in this stub, where Unity's base Graphic returns a shared white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas { get { return gameObject != null ? gameObject.GetComponentInParent<Canvas>() : null; } }

        /// <summary>
        /// Always -1 here because nothing is drawn, where Unity gives the draw order once the
        /// graphic is rendered.
        /// </summary>
        public int depth { get { return -1; } }

        /// <summary>
        /// These do nothing here, where Unity queues the graphic for a layout, vertex or material
        /// rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual void Rebuild(CanvasUpdate update) { }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color from = m_Color;
            Color to = new Color(useRGB ? targetColor.r : from.r, useRGB ? targetColor.g : from.g, useRGB ? targetColor.b : from.b, useAlpha ? targetColor.a : from.a);
            if (fade != null) StopCoroutine(fade);
            fade = null;
            if (duration <= 0f || !isActiveAndEnabled)
            {
                color = to;
                return;
            }
            fade = StartCoroutine(Fade(from, to, duration, ignoreTimeScale));
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(m_Color.r, m_Color.g, m_Color.b, alpha), duration, ignoreTimeScale, true, false);
        }

        IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                color = Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            color = to;
            fade = null;
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && m_RaycastTarget;
        }
    }

    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }

        /// <summary>
        /// Both do nothing here, where Unity updates the stencil and clipping state from the masks
        /// above.
        /// </summary>
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
    }
}
