using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    // Summary:
    //     Vector2 cellSize : The size to use for each cell in the grid.

    // Summary:
    //     Corner startCorner : Which corner the first cell is located in.

    // Summary:
    //     TextAnchor childAlignment : The alignment to use when the children do not fill
    //     out all of the available space.

    // Summary:
    //     RectOffset padding : The padding to add around the child layout group area.

    // Summary:
    //     Vector2 spacing : The spacing to use between layout elements in the grid.

    // Summary:
    //     Axis startAxis : Which axis is considered the primary axis. The primary axis
    //     is the axis along which the group will attempt to fill all available space.


    // Summary:
    //     Constraint : The constraint type on the number of cells on the primary axis.



    public class OptimizedGridLayoutGroup : OptimizedLayoutGroup
    {
        /// <summary>
        /// Settings copied onto the GridLayoutGroup on each refresh; editing them changes nothing
        /// until the next refresh.
        /// </summary>
        [Header("Grid Layout Group")]
        public RectOffset padding = new RectOffset();
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;
        public GridLayoutGroup.Corner startCorner = GridLayoutGroup.Corner.UpperLeft;
        public GridLayoutGroup.Axis startAxis = GridLayoutGroup.Axis.Horizontal;
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
        public GridLayoutGroup.Constraint constraint = GridLayoutGroup.Constraint.Flexible;

        GridLayoutGroup gridLayoutGroup;
        /// <summary>
        /// Runs the base step first, then adds a new GridLayoutGroup and copies every setting above
        /// onto it.
        /// </summary>
        protected override void _Refresh_Instanciations()
        {
            base._Refresh_Instanciations();
            gridLayoutGroup = this.gameObject.AddComponent<GridLayoutGroup>();
            gridLayoutGroup.padding = this.padding;
            gridLayoutGroup.cellSize = this.cellSize;
            gridLayoutGroup.spacing = this.spacing;
            gridLayoutGroup.startCorner = this.startCorner;
            gridLayoutGroup.startAxis = this.startAxis;
            gridLayoutGroup.childAlignment = this.childAlignment;
            gridLayoutGroup.constraint = this.constraint;
        }

        /// <summary>
        /// Removes only the group this instance still references; a null or already destroyed
        /// reference is skipped, so any other GridLayoutGroup stays.
        /// </summary>
        protected override void _Refresh_Destructions()
        {
            base._Refresh_Destructions();
            if (gridLayoutGroup)
            {
                // Immediate removal, unlike Destroy, takes effect before this call returns.
                DestroyImmediate(gridLayoutGroup);
            }
        }
    }
}
