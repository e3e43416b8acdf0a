/*
 * Keeps a HorizontalLayoutGroup on this GameObject in step with the serialized fields. On
 * instantiation refresh, any group it holds is replaced with a newly added one and the fields are
 * copied onto it. On destruction refresh, the group is removed. Each override runs the base step
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class OptimizedHorizontalLayoutGroup : OptimizedLayoutGroup
    {
        [Header("Horizontal Layout Group")]
        public RectOffset padding = new RectOffset();
        public int spacing;
        public bool childControlWidth = true;
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
        public bool childControlHeight;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;

        protected HorizontalLayoutGroup horizontalLayoutGroup;
        protected override void _Refresh_Instanciations()
        {
            base._Refresh_Instanciations();
            // Removing the held group first means repeated refreshes replace the previous group
            // instead of adding another.
            if (horizontalLayoutGroup)
            {
                DestroyImmediate(this.horizontalLayoutGroup);
            }
            horizontalLayoutGroup = this.gameObject.AddComponent<HorizontalLayoutGroup>();
            // When AddComponent returns no component, the settings are skipped and the field stays
            // null.
            if (this.horizontalLayoutGroup != null)
            {
                this.horizontalLayoutGroup.padding = this.padding;
                this.horizontalLayoutGroup.spacing = this.spacing;
                this.horizontalLayoutGroup.childAlignment = this.childAlignment;
                this.horizontalLayoutGroup.childControlWidth = this.childControlWidth;
                this.horizontalLayoutGroup.childControlHeight = this.childControlHeight;
                this.horizontalLayoutGroup.childForceExpandWidth = this.childForceExpandWidth;
                this.horizontalLayoutGroup.childForceExpandHeight = this.childForceExpandHeight;
            }

        }

        protected override void _Refresh_Destructions()
        {
            base._Refresh_Destructions();
            // When the field holds no live group, the component is looked up on this GameObject so
            // that it is still destroyed.
            if (!horizontalLayoutGroup)
            {
                horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            }
            DestroyImmediate(horizontalLayoutGroup);
        }
    }
}
