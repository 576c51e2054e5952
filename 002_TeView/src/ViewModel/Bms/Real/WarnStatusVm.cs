using System.Collections.Generic;
using BrariZa.Common;
using BrariZa.Ptcl;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Real
{
    /// <summary>
    /// One indicator colour per flag of ProtectStatus and TempStatus, read by the flag's name:
    /// {Binding [OV]}, {Binding [MosOT]}. WarnColor while the flag is set, OkColor while it is clear,
    /// OffColor with no data.
    /// </summary>
    public class WarnStatusVm : BaseViewModel
    {
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public string this[string flag]
        {
            get
            {
                lock (_colors)
                {
                    string color;
                    return _colors.TryGetValue(flag, out color) ? color : ColorUtil.OffColor;
                }
            }
        }

        public BmsData BDD
        {
            get => Get<BmsData>();
            set
            {
                Set(value);
                if (value == null)
                {
                    return;
                }
                lock (_colors)
                {
                    Fill(value.ProtectStatus);
                    Fill(value.TempStatus);
                }
                OnPropertyChanged("Item[]");
            }
        }

        private void Fill(object flags)
        {
            if (flags == null)
            {
                return;
            }
            foreach (var p in flags.GetType().GetProperties())
            {
                if (p.PropertyType == typeof(bool))
                {
                    _colors[p.Name] = (bool)p.GetValue(flags) ? ColorUtil.WarnColor : ColorUtil.OkColor;
                }
            }
        }

        public void Clear()
        {
            lock (_colors)
            {
                _colors.Clear();
            }
            OnPropertyChanged("Item[]");
        }
    }
}
