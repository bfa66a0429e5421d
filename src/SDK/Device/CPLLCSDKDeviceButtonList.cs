/*
 * Keeps an owner and a list-buttons device. The constructor builds the button list through the
 * virtual newList, which publishes it under entity 100 with the device's coverType.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// A device shown on its owner as a list of buttons.
	/// </summary>
	public class CPLLCSDKDeviceButtonList
	{
		public Action<string> onConsole;
		protected CPLLCSDKExtensionUIButtonList _list;

		private readonly ICPLLCOwner owner;
		private readonly SOLNOTECBaseDevice device;

		public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
		{
			this.owner = owner;
			this.device = device;
			_list = newList(item, number);
		}

		/// <summary>
		/// This runs from the base constructor, so an override runs before the subclass's
		/// constructor body.
		/// </summary>
		protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			return new CPLLCSDKExtensionUIButtonList(getOwner(), getListDevice().coverType, 100, item, number);
		}

		protected SOLNOTECBaseDevice getDevice()
		{
			return device;
		}

		protected ICPLLCOwner getOwner()
		{
			return owner;
		}

		protected SOLNOTECListButtonsDevice getListDevice()
		{
			return device as SOLNOTECListButtonsDevice;
		}
	}
}
