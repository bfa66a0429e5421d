/*
 * Backs a button-list device with an interlock UI list, which the base class obtains through the
 * overridden newList hook; mode changes and reads of the current value are passed on to that list.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
	{
		public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
			: base(owner, device, item, number) { }

		// Get instance of CPLLCSDKExtensionUIButtonList (or one derived from this) suitable for this context.

		protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			onConsole?.Invoke(string.Format(aa.hm(-825031559), getDevice().Name, item, number));
			return new CPLLCSDKExtensionUIListInterlock(getOwner(), getListDevice().coverType, 100, item, number);
		}

		/// <summary>
		/// Yields an empty string when _list is not an interlock list or its Current is null.
		/// </summary>
		public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

		public void setMode(string mode)
		{
			// The log line is written even when _list is not an interlock list and the mode call
			// below is skipped.
			onConsole?.Invoke(aa.hm(-825031498) + getDevice().Name + aa.hm(-825031469) + mode);

			(_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
		}
	}
}
