/*
 * Turns a stream of BmsData samples into two LiveCharts series, one for voltage and one for
 * current, and widens the bound Y-axis limits as new extremes appear. Each assignment to BDD
 * scales the raw readings, drops a voltage jump of more than 10 and updates the limits. While the
 * run status is not RM_CLOSE it appends a point to both series. A change of status clears the
 * series and seeds them with the last sample seen while closed.
 */
using LiveCharts;
using System;
using BrariZa.Common;
using BrariZa.Ptcl;
using TeView.Common;
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Real
{
    public class VoltCurrentChartVm : BaseViewModel
    {
        /// <summary>
        /// Starting axis ranges of 0–84 for voltage and 0–5 for current hold until the incoming
        /// data moves them.
        /// </summary>
        public VoltCurrentChartVm()
        {
            VoltValues = new ChartValues<double>();
            CurrentValues = new ChartValues<double>();
            MaxVolt = 84;
            MinVolt = 0;
            MaxCur = 5;
            MinCur = 0;
        }

        public double MaxVolt { get => Get<double>(); set => Set(value); }
        public double MinVolt { get => Get<double>(); set => Set(value); }
        public double MaxCur { get => Get<double>(); set => Set(value); }
        public double MinCur { get => Get<double>(); set => Set(value); }


        public ChartValues<double> VoltValues { get; set; }
        public ChartValues<double> CurrentValues { get; set; }

        private BmsData bdd = null;
        private int MaxCnt = 50;
        private int Idx = 0;
        /// <summary>
        /// Run status of the previous sample; a difference from the current one marks a mode
        /// switch.
        /// </summary>
        private int _lastRunStatus = 0;

        /// <summary>
        /// Last sample taken while RM_CLOSE, replayed as the first point after the next switch.
        /// </summary>
        private double _volt = 0;
        private double _current = 0;

        private double maxV = 0;
        /// <summary>
        /// Starts at 500, so the first voltage or current below 500 becomes the minimum.
        /// </summary>
        private double minV = 500;

        private double maxC = 0;
        private double minC = 500;

        /// <summary>
        /// Zero means no voltage has been accepted yet, so the jump filter is off for the first
        /// sample.
        /// </summary>
        private double lastVolt = 0;

        int rmIdx = 20;
        public BmsData BDD
        {
            get
            {
                return bdd;
            }
            set
            {
                // The field is stored before filtering, so the getter also returns samples that
                // are dropped below.
                bdd = value;
                if (bdd != null)
                {
                    var volt = bdd.Volt / 100d;
                    // Example: lastVolt 52.3 and a new reading of 64.0 differ by 11.7, so the
                    // sample is ignored entirely, including its current and chart points.
                    if(lastVolt!=0 && Math.Abs(volt-lastVolt)>10)
                    {
                        return;
                    }
                    lastVolt = volt;
                    if (maxV < volt)
                    {
                        maxV = volt;
                        MaxVolt = maxV + 1;
                    }
                    if (minV > volt)
                    {
                        minV = volt;
                        // Example: a new minimum of 5 gives 5 - 9 = -4, which is clamped to 0.
                        MinVolt = minV - 9;
                        if (MinVolt <0)
                        {
                            MinVolt = 0;
                        }

                    }
                    var current = bdd.Electric / 1000d;

                    if (maxC < current)
                    {
                        maxC = current;
                        MaxCur = maxC + 2;
                    }
                    if (minC > current)
                    {
                        minC = current;
                        MinCur = minC - 2;
                        if (MinCur < 0)
                        {
                            MinCur = 0;
                        }

                    }



                    if (bdd.RunStatus != (int)EnumRunMode.RM_CLOSE)
                    {

                        if (_lastRunStatus != bdd.RunStatus)
                        {
                            VoltValues.Clear();
                            CurrentValues.Clear();
                            // _volt is only above zero once a closed-status sample has been
                            // recorded.
                            if (_volt > 0)
                            {
                                VoltValues.Add(_volt);
                                CurrentValues.Add(_current);
                            }

                            Idx++;
                            _lastRunStatus = bdd.RunStatus;
                        }


                        VoltValues.Add(volt);
                        CurrentValues.Add(current);
                        Idx++;
                    }
                    else
                    {
                        _volt = volt;
                        _current = current;
                        _lastRunStatus = bdd.RunStatus;
                    }

                }
            }
        }

    }
}
