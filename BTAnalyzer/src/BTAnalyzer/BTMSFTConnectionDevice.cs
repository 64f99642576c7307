/*
 * Builds a snapshot of the Bluetooth devices known to Windows by querying the device enumeration
 * API and appending one record per device to a caller-supplied list. Classic devices are gathered
 * first, then LE devices, and within each kind connected devices come before paired ones, so the
 * paired pass can skip addresses already recorded. Each asynchronous query is blocked on with
 * Wait, so the capture is synchronous for the caller. BTMSFTConnections owns the resulting list,
 * logs every entry, and later maps a numeric address back to its device name.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;


// MSFT API needed for extracting BTRadio connection state
namespace BTAnalyzer
{
	/// <summary>
	/// One discovered device: the address parsed from the device id as a 64-bit number, the display
	/// name, whether it came from an LE query, and whether it came from the connected query (true)
	/// or only the paired query (false).
	/// </summary>
	public class BTMSFTConnectionDevice
	{
		public ulong Address;
		public string szName;
		public bool LEDevice;
		public bool connected;
	}

	public class GetBTDevices
	{
		/// <summary>
		/// Connected must run before paired because the paired pass only skips addresses already
		/// listed; in the reverse order each connected paired device would be added twice, first
		/// with connected false. Wait blocks until each query finishes and rethrows any failure
		/// wrapped in an AggregateException.
		/// </summary>
		public void CaptureBTDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			GetConnectedDevices(btMSFTConnectionDeviceList).Wait();
			GetPairedDevices(btMSFTConnectionDeviceList).Wait();
		}
		// CONNECTED DEVICES: 
		async System.Threading.Tasks.Task GetConnectedDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			await FindBluetoothConnectedDevice(btMSFTConnectionDeviceList);
		}

		/// <summary>
		/// Linear scan that returns false at the first matching address and true when nothing
		/// matches, including for an empty list.
		/// </summary>
		bool isAddressNotInList(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList, ulong address)
		{
			foreach(BTMSFTConnectionDevice btMSFTConnectionDevice in btMSFTConnectionDeviceList)
			{
				if (btMSFTConnectionDevice.Address == address)
					return false;
			}

			return true;
		}

		async System.Threading.Tasks.Task FindBluetoothConnectedDevice(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			Windows.Devices.Enumeration.DeviceInformationCollection collection = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelectorFromConnectionStatus(Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected));
			if (collection.Count > 0)
			{
				foreach (Windows.Devices.Enumeration.DeviceInformation device in collection)
				{
					// The address is the second hyphen-separated part of the device id with colons
					// removed, parsed as hexadecimal; a part such as 01:23:45:67:89:ab gives
					// 0x0123456789AB. An id with no hyphen throws IndexOutOfRangeException and
					// non-hex text throws FormatException, which ends the capture and leaves
					// entries already added in the list.
					string szAddress = device.Id.Split('-')[1].Replace(":", "");
					ulong Address = Convert.ToUInt64(szAddress, 16);
					
					BTMSFTConnectionDevice btMSFTConnectionDevice = new BTMSFTConnectionDevice();
					btMSFTConnectionDevice.Address = Address;
					btMSFTConnectionDevice.szName = device.Name;
					btMSFTConnectionDevice.connected = true;
					btMSFTConnectionDevice.LEDevice = false;

					// Connected entries are appended without a duplicate check.
					btMSFTConnectionDeviceList.Add(btMSFTConnectionDevice);
				}
			}
		}


		// PAIRED DEVICES:
		async System.Threading.Tasks.Task GetPairedDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			await FindBluetoothPairedDevice(btMSFTConnectionDeviceList);
		}

		async System.Threading.Tasks.Task FindBluetoothPairedDevice(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			Windows.Devices.Enumeration.DeviceInformationCollection collection = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelectorFromPairingState(true));
			if (collection.Count > 0)
			{
				foreach (Windows.Devices.Enumeration.DeviceInformation device in collection)
				{
					string szAddress = device.Id.Split('-')[1].Replace(":", "");
					ulong Address = Convert.ToUInt64(szAddress, 16);

					// Devices already recorded by the connected pass are skipped here, so they
					// keep connected = true.
					if (this.isAddressNotInList(btMSFTConnectionDeviceList, Address))
					{
						BTMSFTConnectionDevice btMSFTConnectionDevice = new BTMSFTConnectionDevice();
						btMSFTConnectionDevice.Address = Address;
						btMSFTConnectionDevice.szName = device.Name;
						btMSFTConnectionDevice.connected = false;
						btMSFTConnectionDevice.LEDevice = false;

						btMSFTConnectionDeviceList.Add(btMSFTConnectionDevice);
					}
				}
			}
		}

	}


	// LE ASPECTS:

	public class GetBTLEDevices
	{
		/// <summary>
		/// Same order rule as the classic capture, but with LE selectors, and every entry is
		/// flagged LEDevice = true.
		/// </summary>
		public void CaptureBTLEDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			GetConnectedLEDevices(btMSFTConnectionDeviceList).Wait();
			GetPairedLEDevices(btMSFTConnectionDeviceList).Wait();
		}

		// CONNECTED LE DEVICES: 
		async System.Threading.Tasks.Task GetConnectedLEDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			await FindBluetoothConnectedLEDevice(btMSFTConnectionDeviceList);
		}

		async System.Threading.Tasks.Task FindBluetoothConnectedLEDevice(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			Windows.Devices.Enumeration.DeviceInformationCollection collection = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected));
			if (collection.Count > 0)
			{
				foreach (Windows.Devices.Enumeration.DeviceInformation device in collection)
				{
					string szAddress = device.Id.Split('-')[1].Replace(":", "");
					ulong Address = Convert.ToUInt64(szAddress, 16);

					BTMSFTConnectionDevice btMSFTConnectionDevice = new BTMSFTConnectionDevice();
					btMSFTConnectionDevice.Address = Address;
					btMSFTConnectionDevice.szName = device.Name;
					btMSFTConnectionDevice.connected = true;
					btMSFTConnectionDevice.LEDevice = true;

					// This is also appended without a check, so an address already recorded by the
					// classic pass can appear again as an LE entry.
					btMSFTConnectionDeviceList.Add(btMSFTConnectionDevice);
				}
			}
		}


		// PAIRED LE DEVICES:
		async System.Threading.Tasks.Task GetPairedLEDevices(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			await FindBluetoothPairedLEDevice(btMSFTConnectionDeviceList);
		}

		bool isAddressNotInList(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList, ulong address)
		{
			foreach (BTMSFTConnectionDevice btMSFTConnectionDevice in btMSFTConnectionDeviceList)
			{
				if (btMSFTConnectionDevice.Address == address)
					return false;
			}

			return true;
		}

		async System.Threading.Tasks.Task FindBluetoothPairedLEDevice(List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionDeviceList)
		{
			Windows.Devices.Enumeration.DeviceInformationCollection collection = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromPairingState(true));
			if (collection.Count > 0)
			{
				foreach (Windows.Devices.Enumeration.DeviceInformation device in collection)
				{
					string szAddress = device.Id.Split('-')[1].Replace(":", "");
					ulong Address = Convert.ToUInt64(szAddress, 16);

					// The check covers the whole shared list, so a paired LE device whose address
					// was recorded by either classic pass or by the connected LE pass is not added
					// again.
					if (this.isAddressNotInList(btMSFTConnectionDeviceList, Address))
					{
						BTMSFTConnectionDevice btMSFTConnectionDevice = new BTMSFTConnectionDevice();
						btMSFTConnectionDevice.Address = Address;
						btMSFTConnectionDevice.szName = device.Name;
						btMSFTConnectionDevice.connected = false;
						btMSFTConnectionDevice.LEDevice = true;		

						btMSFTConnectionDeviceList.Add(btMSFTConnectionDevice);
					}
				}
			}
		}
	}


	public class BTMSFTConnections
	{
		/// <summary>
		/// Accumulates across calls: nothing here clears it, so calling getAllBTDevices a second
		/// time appends every connected device again.
		/// </summary>
		public List<BTAnalyzer.BTMSFTConnectionDevice> btMSFTConnectionList = new List<BTMSFTConnectionDevice>();
		/// <summary>
		/// Runs the classic capture and then the LE capture into the shared list and logs each
		/// entry. Any exception is caught and logged at debug level, so the list may be only partly
		/// filled.
		/// </summary>
		public void getAllBTDevices(TrinityContext.IServiceContext m_ServiceContext)
		{
			try
			{
				// *** MSFT Options Begin **
				BTAnalyzer.GetBTDevices getBTDevices = new BTAnalyzer.GetBTDevices();
				getBTDevices.CaptureBTDevices(btMSFTConnectionList);

				BTAnalyzer.GetBTLEDevices getBTLEDevices = new BTAnalyzer.GetBTLEDevices();
				getBTLEDevices.CaptureBTLEDevices(btMSFTConnectionList);

				// X4 pads the hex address to at least four digits; longer addresses print in full.
				foreach (BTMSFTConnectionDevice device in btMSFTConnectionList)
					m_ServiceContext.Logger.Debug(string.Format("BT Profile: Name:{0}    Address:0x{1}  LE:{2}   connected:{3}", device.szName, device.Address.ToString("X4"), device.LEDevice, device.connected));

				//  *** MSFT Options End ***
			}
			catch (Exception ex)
			{
				m_ServiceContext.Logger.Debug("BTMSFTConnections.getAllBTDevices: Exception " + ex);
			}

		}

		/// <summary>
		/// Sets profileName to the name of the first entry whose address equals macAddress. With no
		/// match the ref argument keeps the value the caller passed in.
		/// </summary>
		public void getProfileName(TrinityContext.IServiceContext m_ServiceContext, ulong macAddress, ref string profileName)
		{
			foreach (BTMSFTConnectionDevice device in btMSFTConnectionList)
			{
				if (device.Address == macAddress)
				{
					profileName = device.szName;
					break;
				}
			}
		}
	}
}
