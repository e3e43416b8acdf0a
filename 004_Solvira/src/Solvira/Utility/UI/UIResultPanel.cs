/*
 * Keeps resultPanel active only while at least one of its direct children is itself active,
 * checked at Start and every frame, in the editor too.
 */
using UnityEngine;

namespace Solvira.Utility.UI
{
    [ExecuteAlways]
    public class UIResultPanel : MonoBehaviour
    {
        public GameObject resultPanel;


        private void Start()
        {
            Update();
        }

        private void Update()
        {
            var isResultPanelVisible = false;
            foreach (Transform child in resultPanel.transform)
            {
                isResultPanelVisible |= child.gameObject.activeSelf;
            }
            resultPanel.SetActive(isResultPanelVisible);
        }
    }
}
