/*
 * Binds a boolean parameter to a Unity Toggle by specializing InterfaceParameterBlock; SetValue
 * writes to isOn and ignores a null toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class ToggleBlock : InterfaceParameterBlock<bool, Toggle>
    {

        #region protected methods

        protected override void SetValue(Toggle interfaceElement, bool value)
        {
            if (interfaceElement != null)
            {
                interfaceElement.isOn = value;
            }
        }
        #endregion
    }
}
