using System.Collections.Generic;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A list of buttons labelled item 1 to item number, shown on the owner under one entity.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly string entity;
        protected readonly List<string> labels = new List<string>();

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int id, string item, int number)
        {
            this.owner = owner;
            entity = id.ToString();
            owner.setValue(entity, "coverType", coverType);
            for (int n = 1; n <= number; n++)
            {
                labels.Add(item + " " + n);
                owner.setValue(entity, "label" + n, labels[n - 1]);
            }
        }
    }
}
