/*
 * Keeps a map from identifier string to DeviceBoardVm and updates those board view models from bus
 * events. Boards are registered by AddDeviceBoard under their IdStr and looked up with
 * GetDeviceBoard. The two CommunBusVm overrides find boards by the device or message identifier.
 * Connection events clear one board or all of them, while incoming EchoData and BmsData payloads
 * become display strings and a warning count on the matching board.
 */
using System.Collections.Generic;
using TeView.Common;
using TeView.ViewModel.Base;
using BrariZa.Commun;
using BrariZa.Ptcl;
using BrariZa.Dev;
using BrariZa.Common;
using TeView.ViewModel.Bms.Parallel;
using BrariZa.System;
using NLog;

namespace TeView.ViewModel.Bms
{
    public class DeviceListVm : CommunBusVm
    {
        /// <summary>
        /// Keyed by the IdStr a board has when it is added; later changes to IdStr in DataReceived
        /// do not move its entry.
        /// </summary>
        private Dictionary<string, DeviceBoardVm> _devicesDict = new Dictionary<string, DeviceBoardVm>();


        public void AddDeviceBoard(DeviceBoardVm vm)
        {
            // Dictionary.Add throws ArgumentException if a board with the same IdStr is already
            // registered, and ArgumentNullException for a null IdStr.
            _devicesDict.Add(vm.IdStr, vm);
        }

        public DeviceBoardVm GetDeviceBoard(string id)
        {
            // Returns null rather than throwing for an unknown id.
            if (_devicesDict.ContainsKey(id))
            {
                return _devicesDict[id];
            }
            return null;
        }


        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            // A lost device clears only the board keyed by its Identifier, and unknown devices are
            // ignored. A closed channel clears every board, and other statuses leave boards
            // untouched.
            if (busStatus == CommunBusStatus.CHANNEL_DEV_LOST)
            {
                var key = dev.Identifier;
                if (_devicesDict.ContainsKey(key))
                {
                    var db = _devicesDict[key];
                    db.Clear();
                }
            }
            else if (busStatus == CommunBusStatus.CHANNEL_CLOSED)
            {
                foreach (DeviceBoardVm db in _devicesDict.Values)
                {
                    db.Clear();
                }
            }
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
            // Messages with no identifier, or with an identifier that has no registered board, are
            // dropped before any payload handling.
            if (msg.Identifier == null || msg.Identifier == "")
                return;

            var key = msg.Identifier;
            if (!_devicesDict.ContainsKey(key))
                return;

            if (msg.Payload is EchoData)
            {
                EchoData data = msg.Payload as EchoData;
                var dev = _devicesDict[key];
                if (dev != null)
                {
                    // The board shows the echoed device id with an IMEI prefix, so DeviceId 123
                    // gives "IMEI: 123".
                    dev.DeviceId = "IMEI: " + data.DeviceId;
                }
            }
            if (msg.Payload is BmsData)
            {
                BmsData bdd = msg.Payload as BmsData;
                if (!_devicesDict.ContainsKey(key))
                    return;
                var db = _devicesDict[key];
                if (db != null)
                {
                    db.IdStr = bdd.BmsId;
                    
                    var activeChannel = SystemContext.ActiveChannel;
                    if (activeChannel != null
                        && activeChannel.ActiveDevice != null
                        && activeChannel.ActiveDevice.Identifier == msg.Identifier)
                    {
                        // Highlights the board whose identifier matches the active channel's
                        // active device.
                        db.SelectedColor = "#f07b16";
                    }

                    var tempCurrent = "0";
                    // The run status text comes from a resource key built from the numeric status,
                    // so status 2 looks up run_status_2.
                    db.RunStatus = ResourcesHelper.GetResource("run_status_" + bdd.RunStatus);
                    // Electric is divided by 1000 and shown with two decimals. Run status 2 adds a
                    // minus sign, so Electric 12340 shows as "-12.34" in that case and "12.34"
                    // otherwise.
                    float value = bdd.Electric * 1.0f / 1000;
                    if (bdd.RunStatus == 2)
                    {
                        tempCurrent = "-" + value.ToString("f2");
                    }
                    else
                    {
                        tempCurrent = value.ToString("f2");
                    }
                    db.Current = tempCurrent;
                    // Volt and Soc are both divided by 100, so Volt 5120 gives "51.20" and Soc
                    // 8550 gives "85.50".
                    db.PackVolt = (bdd.Volt * 1.0f / 100).ToString("f2");
                    value = bdd.Soc * 1.0f / 100;
                    db.SOC = value.ToString("f2");
                    // The start values lie outside the readings, so the first valid reading
                    // replaces both. If no valid reading arrives, MaxTemp shows "-200.0 / 200.0".
                    float max = -200, min = 200;
                    bool hasInvalidTemp = false;
                    if (bdd.TempStatus != null)
                    {
                        TempStatus ts = bdd.TempStatus;
                        if (ts.TempNo != null)
                        {
                            int tIndex = 0;
                            // The length of TempNo sets how many entries are read, and TempValues
                            // is read at the same position. Readings equal to -50 are left out of
                            // max and min and mark an invalid temperature.
                            foreach (int tempNo in ts.TempNo)
                            {
                                var tempValue = ts.TempValues[tIndex];
                                if (tempValue != -50)
                                {
                                    if (max < tempValue)
                                    {
                                        max = tempValue;
                                    }
                                    if (min > tempValue)
                                    {
                                        min = tempValue;
                                    }
                                }
                                else
                                {
                                    hasInvalidTemp = true;
                                }
                                tIndex++;
                            }
                        }
                        db.MaxTemp = max.ToString("f1") + " / " + min.ToString("f1");
                    }
                    // Each group adds at most one, however many of its flags are set, so the count
                    // runs from 0 to 7. For example, OV together with ChgOC and DsgOC gives 2.
                    int warnNum = 0;
                    if (hasInvalidTemp)
                    {
                        warnNum++;
                    }
                    if (bdd.ProtectStatus.OV)
                    {
                        warnNum++;

                    }
                    if (bdd.ProtectStatus.UV)
                    {
                        warnNum++;
                    }
                    if (bdd.ProtectStatus.OCD || bdd.ProtectStatus.ChgOC || bdd.ProtectStatus.DsgOC)
                    {
                        warnNum++;
                    }
                    if (bdd.ProtectStatus.SCD)
                    {
                        warnNum++;
                    }
                    // The two temperature groups count only when TempStatus is present.
                    if (bdd.TempStatus != null && (bdd.TempStatus.CellChgOT || bdd.TempStatus.CellDsgOT || bdd.TempStatus.MosOT || bdd.TempStatus.EnvOT))
                    {
                        warnNum++;
                    }
                    if (bdd.TempStatus != null && (bdd.TempStatus.CellChgUT || bdd.TempStatus.CellDsgUT || bdd.TempStatus.MosUT || bdd.TempStatus.EnvChgUT))
                    {
                        warnNum++;
                    }
                    db.WarnNum = warnNum.ToString();
                }
            }
        }
    }
}
