/*
 * Vertical variant: on each refresh it adds a VerticalLayoutGroup, set up from its own fields,
 * beside the base ContentSizeFitter, and removes it together with the fitter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class OptimizedVerticalLayoutGroup : OptimizedLayoutGroup
	{
		[Header("Vertical Layout Group")]
		public RectOffset padding = new RectOffset();
		public int spacing;
		public TextAnchor childAlignment;
		public bool childControlWidth = true;
		public bool childControlHeight = false;
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;

		private VerticalLayoutGroup verticalLayoutGroup;



		protected override void _Refresh_Instanciations()
		{
			base._Refresh_Instanciations();

			// In a normal refresh the destruction step has already removed the group, so this only
			// acts if a reference is still alive.
			if (verticalLayoutGroup)
				Object.DestroyImmediate(verticalLayoutGroup);

			verticalLayoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
			if (verticalLayoutGroup)
			{
				// The settings are copied onto a fresh component at every refresh, so edits to
				// these fields show only at the next refresh.
				verticalLayoutGroup.padding = padding;
				verticalLayoutGroup.spacing = spacing;
				verticalLayoutGroup.childAlignment = childAlignment;
				verticalLayoutGroup.childControlWidth = childControlWidth;
				verticalLayoutGroup.childControlHeight = childControlHeight;
				verticalLayoutGroup.childForceExpandWidth = childForceExpandWidth;
				verticalLayoutGroup.childForceExpandHeight = childForceExpandHeight;
			}
		}

		protected override void _Refresh_Destructions()
		{
			base._Refresh_Destructions();

			// As with the fitter, a VerticalLayoutGroup already on the object is destroyed even if
			// this script did not add it.
			if (!verticalLayoutGroup)
				verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
			if (verticalLayoutGroup)
				Object.DestroyImmediate(verticalLayoutGroup);
		}
	}
}
