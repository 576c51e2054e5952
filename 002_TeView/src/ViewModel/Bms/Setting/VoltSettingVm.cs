/*
 * Lists voltage settings in three columns of five, each created from a fixed code by
 * SettingUtil.CreateByCode for CellType.LI_O2. SaveSetting, ConnectChanged and DataReceived have
 * empty bodies. As a result nothing is sent to or read from a device, and the columns show
 * whatever values CreateByCode gives them.
 */
using System.Collections.Generic;
using System.Windows.Input;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Model;
using BrariZa.Ptcl;
using TeView.ViewModel.Base;
using Ptcl = BrariZa.Ptcl;

namespace TeView.ViewModel.Bms.Setting
{
    public class VoltSettingVm : CommunBusVm
    {
        private List<Ptcl.Setting> _firstColumn = null;
        private List<Ptcl.Setting> _secondColumn = null;
        private List<Ptcl.Setting> _thirdColumn = null;

        /// <summary>
        /// FirstColumn is stored through Get/Set, while SecondColumn and ThirdColumn read and write
        /// their plain backing fields directly.
        /// </summary>
        public VoltSettingVm()
        {
            FirstColumn = new List<Ptcl.Setting>();
            FirstColumn.Add(Common.SettingUtil.CreateByCode(22, CellType.LI_O2));
            FirstColumn.Add(Common.SettingUtil.CreateByCode(23, CellType.LI_O2));
            FirstColumn.Add(Common.SettingUtil.CreateByCode(25, CellType.LI_O2));
            FirstColumn.Add(Common.SettingUtil.CreateByCode(65, CellType.LI_O2));
            FirstColumn.Add(Common.SettingUtil.CreateByCode(69, CellType.LI_O2));

            _secondColumn = new List<Ptcl.Setting>();
            _secondColumn.Add(Common.SettingUtil.CreateByCode(57, CellType.LI_O2));
            _secondColumn.Add(Common.SettingUtil.CreateByCode(62, CellType.LI_O2));
            _secondColumn.Add(Common.SettingUtil.CreateByCode(63, CellType.LI_O2));
            _secondColumn.Add(Common.SettingUtil.CreateByCode(64, CellType.LI_O2));
            _secondColumn.Add(Common.SettingUtil.CreateByCode(70, CellType.LI_O2));
            SecondColumn = _secondColumn;

            _thirdColumn = new List<Ptcl.Setting>();
            _thirdColumn.Add(Common.SettingUtil.CreateByCode(58, CellType.LI_O2));
            _thirdColumn.Add(Common.SettingUtil.CreateByCode(66, CellType.LI_O2));
            _thirdColumn.Add(Common.SettingUtil.CreateByCode(67, CellType.LI_O2));
            _thirdColumn.Add(Common.SettingUtil.CreateByCode(68, CellType.LI_O2));
            _thirdColumn.Add(Common.SettingUtil.CreateByCode(71, CellType.LI_O2));
            ThirdColumn = _thirdColumn;
        }

        public List<Ptcl.Setting> FirstColumn { get => Get<List<Ptcl.Setting>>(); set => Set(value); }
        /// <summary>
        /// These accessors bypass Get/Set and use _secondColumn and _thirdColumn as their storage.
        /// </summary>
        public List<Ptcl.Setting> SecondColumn { get => _secondColumn; set => _secondColumn = value; }
        public List<Ptcl.Setting> ThirdColumn { get => _thirdColumn; set => _thirdColumn = value; }


        public ICommand SaveSetting => Cmd() ?? RegCmd(() =>
        {

        }, actionException: (ex) =>
        {
            // Exceptions from the command are logged with an "[ERROR]:" prefix, not rethrown.
            logger.Error("[ERROR]:" + ex);
        });
        protected override void ConnectChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
        }

        protected override void DataReceived(string channel, EvbebexMsg msg)
        {
        }
    }
}
