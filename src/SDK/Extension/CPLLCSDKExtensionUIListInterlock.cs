/*
 * Adds single selection to the button list: setMode selects the label equal to the mode, or none,
 * and publishes selectedN for every button.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list of which at most one button is selected.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        private int selected = -1;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int id, string item, int number)
            : base(owner, coverType, id, item, number) { }

        public string Current => selected < 0 ? null : labels[selected];

        public void setMode(string mode)
        {
            // IndexOf is case-sensitive; no match gives -1, so every selectedN is false and
            // Current is null.
            selected = labels.IndexOf(mode);
            for (int n = 0; n < labels.Count; n++)
                owner.setValue(entity, "selected" + (n + 1), n == selected);
        }
    }
}
