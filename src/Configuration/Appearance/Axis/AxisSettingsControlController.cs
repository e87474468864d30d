/*
 * Edits one axis's display settings in a working copy and reports back to a view through the model
 * listener. Initialize must run first: it stores the settings, the axis kind and the record,
 * derives the time unit, and fills every editor. Each change handler writes valid input into the
 * working copy and shows or clears an error message at the matching editor position. Because
 * tick-mark checks depend on the axis range, every change to mode, min, max, length or fixed
 * spacing reruns both tick-mark checks. Time axes parse and format durations; all other axes use
 * IEC numeric text.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.Trace.Configuration.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;
using System.Globalization;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis
{
    sealed class AxisSettingsControlController : IAxisSettingsControlViewListener
    {
        /// <summary>
        /// Receives every display, enable, visibility and error call; set once in the constructor.
        /// </summary>
        readonly IAxisSettingsControlModelListener _axisSettingsControlModelListener;
        /// <summary>
        /// Edited in place by every handler; Initialize casts to IAxisSettings2, so a settings
        /// object without that interface makes the cast throw.
        /// </summary>
        IAxisSettings2 _axisSettingsWorkingCopy;
        EAxis _eAxis;
        ITraceRecord6 _traceRecordWorkingCopy;
        /// <summary>
        /// True when the record's resolution is microseconds; selects the duration parser and
        /// formatter for the time axis.
        /// </summary>
        bool _bMicroSeconds;
        /// <summary>
        /// Raw tick distance text as last typed, kept even when it does not parse, so it can be
        /// rechecked whenever the range changes.
        /// </summary>
        string _stTickMarkDistance;
        /// <summary>
        /// Used as a set of editor positions currently in error; only the keys matter and every
        /// value is null.
        /// </summary>
        readonly Dictionary<EditorPosition, Object> _htErrors;

        internal AxisSettingsControlController(IAxisSettingsControlModelListener axisSettingsControlModelListener)
        {
            _axisSettingsControlModelListener = axisSettingsControlModelListener;
            _htErrors = new Dictionary<EditorPosition, object>();
        }

        /// <summary>
        /// Adding an already present position is a no-op, so repeated failures do not throw.
        /// </summary>
        void AddError(EditorPosition eEditorPosition)
        {
            if (!_htErrors.ContainsKey(eEditorPosition))
                _htErrors.Add(eEditorPosition, null);
        }

        void RemoveError(EditorPosition eEditorPosition)
        {
            _htErrors.Remove(eEditorPosition);
        }

        /// <summary>
        /// Only min, max and length failures enter the error set; the tick-mark checks only show
        /// messages, so they do not affect this result.
        /// </summary>
        public bool HasValidConfiguration
        {
            get
            {
                return _htErrors.Count == 0;
            }
        }

        public event EventHandler PreviewRequired;

        /// <summary>
        /// The record is also cast to ITraceRecord7 to read its resolution, which must be known
        /// before any value is formatted below.
        /// </summary>
        public void Initialize(IAxisSettings axisSettings, EAxis eAxis, ITraceRecord6 traceRecordWorkingCopy)
        {
            _axisSettingsWorkingCopy = (IAxisSettings2)axisSettings;
            _eAxis = eAxis;
            _traceRecordWorkingCopy = traceRecordWorkingCopy;
            _bMicroSeconds = Utils.IsResolutionMicroseconds((ITraceRecord7)traceRecordWorkingCopy);
            // Description editors are shown only for non-time axes, and fixed length and length
            // only for the time axis.
            _axisSettingsControlModelListener.SetVisible(EditorPosition.DescriptionAvailable, _eAxis != EAxis.TimeAxis);
            _axisSettingsControlModelListener.SetVisible(EditorPosition.DescriptionText, _eAxis != EAxis.TimeAxis);
            _axisSettingsControlModelListener.SetVisible(EditorPosition.FixedLength, _eAxis == EAxis.TimeAxis);
            _axisSettingsControlModelListener.SetVisible(EditorPosition.Length, _eAxis == EAxis.TimeAxis);
            _axisSettingsControlModelListener.ShowDisplayMode(_axisSettingsWorkingCopy.Mode);
            AdjustAccessibility(_axisSettingsWorkingCopy.Mode);
            _axisSettingsControlModelListener.ShowMinimumValue(ValueToStr(_axisSettingsWorkingCopy.MinVal));
            _axisSettingsControlModelListener.ShowMaximumValue(ValueToStr(_axisSettingsWorkingCopy.MaxVal));
            _axisSettingsControlModelListener.ShowRange(ValueToStr(_axisSettingsWorkingCopy.Range));
            _axisSettingsControlModelListener.ShowGrid(_axisSettingsWorkingCopy.DrawGrid);
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.GridColor, _axisSettingsWorkingCopy.DrawGrid);
            // The font is built here but shown only after all other fields.
            Font font = new Font(_axisSettingsWorkingCopy.Font.Name, _axisSettingsWorkingCopy.Font.Size, (FontStyle)CnfH.GetStyleFlags(_axisSettingsWorkingCopy.Font));
            // The grid color is passed to the view as a System.Drawing.Color rebuilt from its ARGB
            // integer.
            int iArgb = _axisSettingsWorkingCopy.GridColor.ToArgb();
            _axisSettingsControlModelListener.ShowGridColor(System.Drawing.Color.FromArgb(iArgb));
            _axisSettingsControlModelListener.ShowDescription(_axisSettingsWorkingCopy.DrawDescription);
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.DescriptionText, _axisSettingsWorkingCopy.DrawDescription);
            // The second ShowDescription call uses the string overload to show the text; the first
            // showed the on/off flag.
            _axisSettingsControlModelListener.ShowDescription(_axisSettingsWorkingCopy.Description);
            // The formatted distance is cached before it is shown so that later rechecks start
            // from the same text.
            _stTickMarkDistance = ValueToStr(_axisSettingsWorkingCopy.TickMarkFixedDistance);
            _axisSettingsControlModelListener.ShowFixedSpacing(_axisSettingsWorkingCopy.TickMarkFixedSpacing);
            _axisSettingsControlModelListener.ShowTickMarkDistance(_stTickMarkDistance);
            _axisSettingsControlModelListener.ShowTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
            _axisSettingsControlModelListener.ShowFont(font);
        }

        /// <summary>
        /// After the mode is stored, the cached distance text is passed back through
        /// TickMarkDistanceChanged, so a distance that fits the new range is also stored.
        /// </summary>
        public void DisplayModeChanged(EAxisScaleMode eAxisScaleMode)
        {
            _axisSettingsWorkingCopy.Mode = eAxisScaleMode;
            AdjustAccessibility(eAxisScaleMode);
            //update display
            TickMarkDistanceChanged(_stTickMarkDistance);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// Both texts are needed because validity depends on the pair; passing true puts an
        /// ordering error on the Minimum editor.
        /// </summary>
        public void MinimumValueChanged(String stMinimumValue, String stMaximumValue)
        {
            double dMin;
            double dMax;
            // Min and max are stored together only when both parse and min is below max; otherwise
            // both keep their old values.
            if (CheckMinMax(true, stMinimumValue, stMaximumValue, out dMin, out dMax))
            {
                _axisSettingsWorkingCopy.MinVal = dMin;
                _axisSettingsWorkingCopy.MaxVal = dMax;
            }
            //update display
            // The tick distance check depends on the range, which min/max just changed, and a
            // distance that only now fits is stored.
            TickMarkDistanceChanged(_stTickMarkDistance);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// Mirrors MinimumValueChanged, except that an ordering error is shown at the Maximum
        /// editor.
        /// </summary>
        public void MaximumValueChanged(String stMinimumValue, String stMaximumValue)
        {
            double dMin;
            double dMax;
            if (CheckMinMax(false, stMinimumValue, stMaximumValue, out dMin, out dMax))
            {
                _axisSettingsWorkingCopy.MaxVal = dMax;
                _axisSettingsWorkingCopy.MinVal = dMin;
            }
            //update display
            TickMarkDistanceChanged(_stTickMarkDistance);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// CheckLength only shows the message; this method records or clears the Length error. For
        /// example, "0" parses but is not positive, so Range is kept and Length enters the error
        /// set.
        /// </summary>
        public void LengthChanged(String stLength)
        {
            double dLength;
            if (CheckLength(stLength, out dLength))
            {
                _axisSettingsWorkingCopy.Range = dLength;
                RemoveError(EditorPosition.Length);
            }
            else
                AddError(EditorPosition.Length);
            //update display
            TickMarkDistanceChanged(_stTickMarkDistance);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// The grid color editor is enabled only while a grid is drawn.
        /// </summary>
        public void GridChanged(bool bGrid)
        {
            _axisSettingsWorkingCopy.DrawGrid = bGrid;
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.GridColor, bGrid);
        }

        public void GridColorChanged(Color color)
        {
            _axisSettingsWorkingCopy.GridColor = color;
        }

        /// <summary>
        /// The flag overload toggles drawing and enables the text editor; the string overload below
        /// stores only the text.
        /// </summary>
        public void DescriptionChanged(bool bDescriptionAvailable)
        {
            _axisSettingsWorkingCopy.DrawDescription = bDescriptionAvailable;
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.DescriptionText, bDescriptionAvailable);
        }

        public void DescriptionChanged(string stDescriptionText)
        {
            _axisSettingsWorkingCopy.Description = stDescriptionText;
        }

        /// <summary>
        /// The chosen font is written into the working copy's existing font descriptor rather than
        /// replacing it.
        /// </summary>
        public void FontChanged(Font font)
        {
            CnfH.Font2Desc(_axisSettingsWorkingCopy.Font, font);
        }

        public void FixedSpacingChanged(bool bFixedSpacing)
        {
            _axisSettingsWorkingCopy.TickMarkFixedSpacing = bFixedSpacing;
            // Enabling of the distance and subdivision fields depends on fixed spacing, so
            // accessibility is recomputed and the tick checks, skipped without it, are rerun.
            AdjustAccessibility(_axisSettingsWorkingCopy.Mode);
            //update display
            TickMarkDistanceChanged(_stTickMarkDistance);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// Also called internally with the cached text, which stores a distance that has just
        /// become valid after a range change.
        /// </summary>
        public void TickMarkDistanceChanged(string stDistance)
        {
            _stTickMarkDistance = stDistance;
            //update display
            double dMillis;
            // Nothing is stored when the check fails or is skipped, and a near-zero result is
            // never stored, so invalid input keeps the previous distance.
            if (CheckTickMarkDistance(out dMillis) && Math.Abs(dMillis) > 1e-10)
                _axisSettingsWorkingCopy.TickMarkFixedDistance = dMillis;
        }

        public void TickMarkSubdivisionsChanged(string stCountSubdivisions)
        {
            // Starts at 1; only a count the check accepts (1 to 10) is stored, so invalid input
            // keeps the previous count.
            int iCountSubdivisions = 1;
            if (CheckTickMarkSubdivisions(stCountSubdivisions, ref iCountSubdivisions))
                _axisSettingsWorkingCopy.TickMarkFixedSubdivisions = iCountSubdivisions;
        }

        /// <summary>
        /// The defaults for this axis are copied into the working copy, and then Initialize shows
        /// them again.
        /// </summary>
        public void Reset()
        {
            IAppearanceSettings appearanceSettings = Utils.GetDefaultAppearanceSettings();
            CopyTo(GetDefaultAxisSettings(appearanceSettings), _axisSettingsWorkingCopy);
            // Every shown error is cleared before the set is emptied; clearing afterwards matters,
            // since changing the dictionary while its keys are enumerated would throw.
            foreach (EditorPosition eEditorPosition in _htErrors.Keys)
                _axisSettingsControlModelListener.ShowError(eEditorPosition, string.Empty);
            _htErrors.Clear();
            Initialize(_axisSettingsWorkingCopy, _eAxis, _traceRecordWorkingCopy);
            double dMillis;
            // The tick checks run again so that their messages match the defaults; the parsed
            // distance is not used.
            CheckTickMarkDistance(out dMillis);
            CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
        }

        /// <summary>
        /// The working copy is copied into the axis object obtained from the default appearance,
        /// those appearance settings are saved as the default, and the user is informed.
        /// </summary>
        public void UseAsDefault()
        {
            IAppearanceSettings appearanceSettings = Utils.GetDefaultAppearanceSettings();
            IAxisSettings axisSettingsInDefaultAppearanceSettings = GetDefaultAxisSettings(appearanceSettings);
            CopyTo(_axisSettingsWorkingCopy, axisSettingsInDefaultAppearanceSettings);
            APEnvironment.CreateTraceDefaultConfiguration().SetDefaultAppearance(appearanceSettings);
            APEnvironment.MessageService.Information(Strings.AppearanceSavedAsDefault, string.Empty);
        }

        public void Preview()
        {
            if (PreviewRequired != null)
                PreviewRequired(this, new EventArgs());
        }

        IAxisSettings GetDefaultAxisSettings(IAppearanceSettings appearanceSettings)
        {
            // Any axis other than the time axis maps to the common Y axis settings.
            return _eAxis == EAxis.TimeAxis ? appearanceSettings.TimeAxis : appearanceSettings.YAxisCommon;
        }

        bool ParseAxisVal(string st, out double d)
        {
            // Time axes parse a duration in milliseconds or microseconds; other axes parse an IEC
            // numeric literal.
            return _eAxis == EAxis.TimeAxis ? TraceConfigurationUtilitiesWrapper.ParseDuration(st, _bMicroSeconds, out d) : APEnvironment.TraceConfigurationUtilities.ParseIECToDouble(st, out d);
        }

        /// <summary>
        /// The stages run in order and stop at the first failure, each setting the position and
        /// message to report: min format, max format, then min &lt; max. For example, min "5" and
        /// max "3" both parse, but 5 &lt; 3 fails, so ErrMinNotLessThanMax is shown at Minimum when
        /// bMin is true and at Maximum otherwise.
        /// </summary>
        bool CheckMinMax(bool bMin, string stMinVal, string stMaxVal, out double dMin, out double dMax)
        {
            dMin = 0;
            dMax = 0;

            bool bValid = true;
            EditorPosition editorPosition = EditorPosition.Undefined;
            String stMessage = string.Empty;

            if (bValid)
            {
                bValid = this.ParseAxisVal(stMinVal, out dMin);
                editorPosition = EditorPosition.Minimum;
                stMessage = Strings.ErrInvalidFormat;
            }
            if (bValid)
            {
                bValid = this.ParseAxisVal(stMaxVal, out dMax);
                editorPosition = EditorPosition.Maximum;
                stMessage = Strings.ErrInvalidFormat;
            }
            if (bValid)
            {
                bValid = dMin < dMax;
                if (bMin) editorPosition = EditorPosition.Minimum;
                else editorPosition = EditorPosition.Maximum;
                stMessage = Strings.ErrMinNotLessThanMax;
            }

            // Success clears the messages and errors of both fields; a failure flags only the one
            // position found.
            if (bValid)
            {
                _axisSettingsControlModelListener.ShowError(EditorPosition.Minimum, string.Empty);
                _axisSettingsControlModelListener.ShowError(EditorPosition.Maximum, string.Empty);
                RemoveError(EditorPosition.Minimum);
                RemoveError(EditorPosition.Maximum);
            }
            else
            {
                _axisSettingsControlModelListener.ShowError(editorPosition, stMessage);
                AddError(editorPosition);
            }
            return bValid;
        }

        /// <summary>
        /// ShowError runs in every case, and an empty message clears the editor. Parse failure
        /// gives ErrInvalidFormat, and a value of zero or less gives ErrLengthNotPositive.
        /// </summary>
        bool CheckLength(string stLength, out double d)
        {
            d = 0;
            bool bValid = true;
            String stMessage = string.Empty;
            if (bValid)
            {
                bValid = this.ParseAxisVal(stLength, out d);
                stMessage = Strings.ErrInvalidFormat;
            }
            if (bValid)
            {
                bValid = 0 < d;
                stMessage = Strings.ErrLengthNotPositive;
            }
            if (bValid)
                stMessage = string.Empty;
            _axisSettingsControlModelListener.ShowError(EditorPosition.Length, stMessage);
            return bValid;
        }

        string ValueToStr(double dValue)
        {
            // Both time formatters get the argument 1; microsecond records use LTimeToStr.
            if (_eAxis == EAxis.TimeAxis)
            {
                if (_bMicroSeconds)
                    return APEnvironment.TraceConfigurationUtilities.LTimeToStr(dValue, 1);
                return TraceConfigurationUtilitiesWrapper.TimeToStr(dValue, 1);
            }
            return CnfH.ValueToStrFree(dValue, FPTraitsDouble.Inst);
        }

        /// <summary>
        /// RecordRange disables min, max and length; Absolute enables min and max only; Relative
        /// enables length only. Any other mode leaves those three as they are.
        /// </summary>
        void AdjustAccessibility(EAxisScaleMode eAxisScaleMode)
        {
            switch (eAxisScaleMode)
            {
                case EAxisScaleMode.RecordRange:
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, false);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, false);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, false);
                    break;

                case EAxisScaleMode.Absolute:
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, true);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, true);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, false);
                    break;

                case EAxisScaleMode.Relative:
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, false);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, false);
                    _axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, true);
                    break;
            }
            // Tick-mark and fixed-spacing editors are enabled unless the range comes from the
            // record; distance and subdivisions also need fixed spacing.
            bool bEnable = (EAxisScaleMode.RecordRange != eAxisScaleMode);
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarks, bEnable);
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.FixedSpacing, bEnable);
            bEnable = bEnable && _axisSettingsWorkingCopy.TickMarkFixedSpacing;
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarkDistance, bEnable);
            _axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarkSubdivisions, bEnable);
        }

        /// <summary>
        /// Checked only with fixed spacing and a mode other than RecordRange; otherwise the result
        /// is valid and dDistance stays 0. With Absolute min 0 and max 100, "10" gives 10 ticks and
        /// passes, "4" gives 25 &gt; 20 (too small), and "100" gives 1, which is not &gt; 1 (too
        /// large).
        /// </summary>
        bool CheckTickMarkDistance(out double dDistance)
        {
            dDistance = 0;

            bool bValid = true;
            string stMessage = null;

            double dRange = GetRange();

            if (_axisSettingsWorkingCopy.TickMarkFixedSpacing && EAxisScaleMode.RecordRange != _axisSettingsWorkingCopy.Mode)
            {
                if (bValid)
                {
                    bValid = this.ParseAxisVal(_stTickMarkDistance, out dDistance);
                    stMessage = Strings.ErrInvalidFormat;
                }
                if (bValid)
                {
                    bValid = 0 < dDistance;
                    stMessage = Strings.ErrTickMarkDistanceNotPositive;
                }
                if (bValid)
                {
                    bValid = dRange / dDistance <= 20;
                    stMessage = Strings.ErrTickMarkDistanceTooSmall;
                }
                if (bValid)
                {
                    bValid = dRange / dDistance > 1;
                    stMessage = Strings.ErrTickMarkDistanceTooLarge;
                }
            }
            if (bValid)
                stMessage = string.Empty;
            _axisSettingsControlModelListener.ShowError(EditorPosition.TickMarkDistance, stMessage);
            return bValid;
        }

        /// <summary>
        /// Validates a count that is already stored; the null text skips parsing.
        /// </summary>
        bool CheckTickMarkSubdivisions(int iCountSubdivisions)
        {
            return CheckTickMarkSubdivisions(null, ref iCountSubdivisions);
        }

        /// <summary>
        /// Text is parsed as an invariant-culture integer into the ref argument, which must then
        /// lie from 1 to 10: "0" fails as not positive and "11" as too many. Like the distance
        /// check, it is skipped without fixed spacing or in RecordRange mode.
        /// </summary>
        bool CheckTickMarkSubdivisions(String stTickMarkSubdivisions, ref int iCountSubdivisions)
        {
            bool bValid = true;
            string stMessage = null;

            if (_axisSettingsWorkingCopy.TickMarkFixedSpacing && EAxisScaleMode.RecordRange != _axisSettingsWorkingCopy.Mode)
            {
                if (bValid)
                {
                    if (stTickMarkSubdivisions != null)
                    {
                        bValid = Int32.TryParse(stTickMarkSubdivisions, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out iCountSubdivisions);
                        stMessage = Strings.ErrInvalidFormat;
                    }
                }
                if (bValid)
                {
                    bValid = 0 < iCountSubdivisions;
                    stMessage = Strings.ErrTickMarkSubdivisionsNotPositive;
                }
                if (bValid)
                {
                    bValid = iCountSubdivisions <= 10;
                    stMessage = Strings.ErrTickMarkSubdivisionsTooMany;
                }
            }
            if (bValid)
                stMessage = string.Empty;
            _axisSettingsControlModelListener.ShowError(EditorPosition.TickMarkSubdivisions, stMessage);
            return bValid;
        }

        /// <summary>
        /// Absolute uses MaxVal - MinVal, Relative uses the stored Range, and RecordRange gives 0.
        /// </summary>
        double GetRange()
        {
            double dRange = 0;
            switch (_axisSettingsWorkingCopy.Mode)
            {
                case EAxisScaleMode.RecordRange:
                    dRange = 0;
                    break;
                case EAxisScaleMode.Absolute:
                    dRange = _axisSettingsWorkingCopy.MaxVal - _axisSettingsWorkingCopy.MinVal;
                    break;
                case EAxisScaleMode.Relative:
                    dRange = _axisSettingsWorkingCopy.Range;
                    break;
            }
            return dRange;
        }

        /// <summary>
        /// Used in both directions: by Reset from the defaults and by UseAsDefault into them. Font
        /// fields are written into the target's existing descriptor.
        /// </summary>
        internal static void CopyTo(IAxisSettings source, IAxisSettings target)
        {
            target.Color = source.Color;
            target.Description = source.Description;
            target.DrawDescription = source.DrawDescription;
            target.DrawGrid = source.DrawGrid;
            target.Font.Name = source.Font.Name;
            target.Font.Size = source.Font.Size;
            // Style flags are copied only when both fonts are IFontDesc2.
            if (target.Font is IFontDesc2 && source.Font is IFontDesc2)
                ((IFontDesc2)target.Font).Flags = ((IFontDesc2)source.Font).Flags;
            target.GridColor = source.GridColor;
            target.MaxVal = source.MaxVal;
            target.MinVal = source.MinVal;
            target.Mode = source.Mode;
            target.Range = source.Range;
            //extended attributes
            IAxisSettings2 sourceExtendedSettings = source as IAxisSettings2;
            IAxisSettings2 targetExtendedSettings = target as IAxisSettings2;
            // Tick-mark settings are copied only when both sides implement IAxisSettings2.
            if (sourceExtendedSettings != null && targetExtendedSettings != null)
            {
                targetExtendedSettings.TickMarkFixedSpacing = sourceExtendedSettings.TickMarkFixedSpacing;
                targetExtendedSettings.TickMarkFixedDistance = sourceExtendedSettings.TickMarkFixedDistance;
                targetExtendedSettings.TickMarkFixedSubdivisions = sourceExtendedSettings.TickMarkFixedSubdivisions;
            }
        }
    }
}
