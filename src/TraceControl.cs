/*
 * Prints a trace record in one of two modes, chosen on each PrintPage call from the context's
 * print type. The file mode draws the recorded signals as a plot, with trigger lines and cursors,
 * followed by a text description of legend, trigger, configuration and comment. The documentation
 * mode lists the record settings as key/value lines laid out by TracePrintLine. Progress between
 * PrintPage calls lives in fields: _nCurrentLine holds the next documentation line and _bFirstPage
 * says whether the plot is still to come. A true return means output continues on another page.
 * EventArgsFCursor is a small read-only pair of integers for event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics; // for Debug
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Trace.SignalPane;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.Trace
{
    #region EventArgsFCursor
    /// <summary>
    /// Event data holding two integers fixed at construction and exposed read-only through
    /// NumBefore and NumNow.
    /// </summary>
    public class EventArgsFCursor : EventArgs
    {
        private readonly int m_iNumBefore;
        private readonly int m_iNumNow;

        public EventArgsFCursor(int iNumBefore, int iNumNow)
        {
            m_iNumBefore = iNumBefore;
            m_iNumNow = iNumNow;
        }

        public int NumBefore
        {
            get { return m_iNumBefore; }
        }

        public int NumNow
        {
            get { return m_iNumNow; }
        }
    }
    #endregion

    #region FPlot

    #region TracePrintLine
    /// <summary>
    /// One documentation line: an optional key drawn first, a value drawn right after it, and an
    /// indent string that is only measured, never drawn, so both shift right by its width.
    /// </summary>
    internal class TracePrintLine
    {
        readonly string _stKey = string.Empty;
        readonly string _stValue = string.Empty;
        readonly string _stIndentText = string.Empty;

        public TracePrintLine(string stKey, string stValue, string stIndentText)
        {
            _stKey = stKey;
            _stValue = stValue;
            _stIndentText = stIndentText;
        }

        /// <summary>
        /// Key-only line: value and indent stay empty, so the text is drawn at the left edge, as
        /// used for headings and spacer lines.
        /// </summary>
        public TracePrintLine(string stKey)
        {
            _stKey = stKey;
        }

        /// <summary>
        /// Draws the line at the top of pageRect and returns its height in pixels. It returns -1
        /// without drawing when the line would reach past pageRect.Bottom; the caller reads -1 as a
        /// request to move the line to the next page.
        /// </summary>
        public int Print(Graphics g, Rectangle pageRect, Font font, Brush brush)
        {
            int nIndentWidth = 0;
            int nY = pageRect.Top;

            if (_stIndentText != string.Empty)
            {
                SizeF tsize = g.MeasureString(_stIndentText, font, pageRect.Width);
                Size IndentSize = tsize.ToSize();
                nIndentWidth = IndentSize.Width;
            }

            // Width left for key and value once the indent is taken off.
            int nValueWidth = pageRect.Width - nIndentWidth;

            int nLineHeight = 0;

            int nKeyWidth = 0;

            if (_stKey != string.Empty)
            {
                // The value is measured in the width left after the key, so its wrapped height
                // matches the rectangle it is later drawn into; the line is as tall as the taller
                // of the two, e.g. a key 20 high beside a value wrapping to 60 gives 60.
                Size keySize = g.MeasureString(_stKey, font, nValueWidth).ToSize();
                Size valueSize = g.MeasureString(_stValue, font, nValueWidth - keySize.Width).ToSize();

                nLineHeight = Math.Max(keySize.Height, valueSize.Height);
                nKeyWidth = keySize.Width;
            }
            else
            {
                // Without a key the value may use the whole width after the indent.
                SizeF tsize = g.MeasureString(_stValue, font, nValueWidth);
                Size valueSize = tsize.ToSize();

                nLineHeight = valueSize.Height;
            }

            // if break is needed
            if (nY + nLineHeight > pageRect.Bottom)
            {
                return -1;
            }

            // Draw Text
            Rectangle rectText = new Rectangle(pageRect.X + nIndentWidth, nY, pageRect.Width - nIndentWidth, nLineHeight);

            if (_stKey != string.Empty)
            {
                g.DrawString(_stKey, font, brush, rectText);
                // After the key is drawn, the rectangle is narrowed by the key width so the value
                // starts right after it and wraps within the remaining space.
                rectText.X += nKeyWidth;
                rectText.Width -= nKeyWidth;
            }

            if (_stValue != string.Empty)
            {
                g.DrawString(_stValue, font, brush, rectText);
            }

            return nLineHeight;
        }
    }
    #endregion

    #region TracePrintPainter
    /// <summary>
    /// Print painter for one trace editor; it draws all output through _g, which PrintPage replaces
    /// on every call, and keeps paging state in _nCurrentLine and _bFirstPage.
    /// </summary>
    internal class TracePrintPainter : IPrintPainterEx, IDisposable
    {
        private readonly ITraceEditor _trace;
        /// <summary>
        /// Index of the next documentation line to print; -1 until the lines are built.
        /// </summary>
        private int _nCurrentLine;
        private readonly Font _font;
        private Brush _brush;
        /// <summary>
        /// Height of one text row; stays 20 until PrintRecord measures it from the font.
        /// </summary>
        private int _nTextHeight = 20;

        /// <summary>
        /// Printable page area in translated coordinates, so its origin is always 0,0.
        /// </summary>
        private Rectangle _rectPage = new Rectangle();

        private Graphics _g = null;

        /// <summary>
        /// Cleared only after a file page on which the plot took the whole page, so the next call
        /// prints the description at the top.
        /// </summary>
        private bool _bFirstPage = true;

        private List<TracePrintLine> _alTracePrintLines = new List<TracePrintLine>();

        /// <summary>
        /// Used to decide which signals are visible and therefore plotted.
        /// </summary>
        readonly SignalPane.SignalPane m_signalPane;

        readonly IDisplayDriver _driver;

        #region Constructor

        /// <summary>
        /// The font is borrowed from the editor's control; the brush is created here and owned by
        /// this painter.
        /// </summary>
        public TracePrintPainter(ITraceEditor trace, SignalPane.SignalPane signalPane)
        {
            Debug.Assert(trace != null);

            _trace = trace;

            _font = _trace.Control.Font;
            _brush = new SolidBrush(Color.Black);

            // -1 tells PrintDocumentation to build its lines on its first call.
            _nCurrentLine = -1;

            _driver = new DisplayDriverWinForms();
            m_signalPane = signalPane;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases only the brush; the font belongs to the control and is left alone.
        /// </summary>
        public void Dispose()
        {
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
        }
        #endregion

        #region IPrintPainterEx members
        /// <summary>
        /// The context is cast to IPrintContext2, so it must implement that interface or the cast
        /// throws. Print types other than File and Documentation draw nothing and return false.
        /// </summary>
        public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
        {
            IPrintContext2 ctx2 = (IPrintContext2)ctx;

            nConsumedHeight = 0;
            // Stored because every helper draws through _g instead of taking the context.
            _g = ctx.Graphics;
            if (ctx2.TypeOfPrint == PrintType.File)
            {
                return PrintFile(ctx, out nConsumedHeight);
            }
            else if (ctx2.TypeOfPrint == PrintType.Documentation)
            {
                return PrintDocumentation(ctx, out nConsumedHeight);
            }

            return false;
        }
        #endregion

        #region Print
        /// <summary>
        /// Returns true only when PrintRecord needed the whole page for the plot; _bFirstPage then
        /// drops so the next call prints just the description.
        /// </summary>
        private bool PrintFile(IPrintContext ctx, out int nConsumedHeight)
        {
            nConsumedHeight = 0;

            if (PrintRecord(ctx, out nConsumedHeight) == true)
            {
                _bFirstPage = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lays out lines from _nCurrentLine downward on this page. It returns true while lines
        /// remain for a later page and false once all are drawn; nConsumedHeight sums the heights
        /// drawn here.
        /// </summary>
        private bool PrintDocumentation(IPrintContext ctx, out int nConsumedHeight)
        {
            nConsumedHeight = 0;

            if (_nCurrentLine == -1)
            {
                _alTracePrintLines = CreateDocumentationLines();
                _nCurrentLine = 0;
            }

            int nY = ctx.ThisPageRect.Top;

            // Print All Lines
            while (_nCurrentLine < _alTracePrintLines.Count)
            {
                TracePrintLine tpTracePrintLine = _alTracePrintLines[_nCurrentLine];

                // The rectangle runs from the current Y to the page bottom, because its top is the
                // page top plus the consumed height and its height is the page height minus that
                // amount.
                Rectangle rectLine = new Rectangle(ctx.ThisPageRect.X, nY, ctx.ThisPageRect.Width, ctx.ThisPageRect.Height - nConsumedHeight);

                int nHeight = tpTracePrintLine.Print(_g, rectLine, _font, _brush);

                if (nHeight < 0)
                {
                    // A line taller than a whole page is drawn clipped to this page and skipped past.
                    if (nConsumedHeight == 0)
                    {
                        // Saving and restoring the state keeps the page clip from affecting later
                        // drawing.
                        GraphicsState state = _g.Save();
                        _g.IntersectClip(ctx.ThisPageRect);
                        // This height puts the rectangle's bottom at int.MaxValue, so Print's fit
                        // test cannot reject the line and only the clip cuts it at the page edge.
                        rectLine.Height = int.MaxValue - nY;
                        tpTracePrintLine.Print(_g, rectLine, _font, _brush);
                        _g.Restore(state);
                        _nCurrentLine++;
                        // Reporting the full page height signals that nothing more fits on this
                        // page.
                        nConsumedHeight = ctx.ThisPageRect.Height;
                        return _nCurrentLine < _alTracePrintLines.Count;
                    }
                    // The line does not fit, but the page already has content; _nCurrentLine is
                    // left as is so the same line opens the next page.
                    return true;
                }

                _nCurrentLine++;

                nY += nHeight;
                nConsumedHeight += nHeight;
            }

            return false;
        }

        // creates the lines for file documentation
        private List<TracePrintLine> CreateDocumentationLines()
        {
            List<TracePrintLine> tplRetTracePrintLines = new List<TracePrintLine>();

            // A single space is not an empty string, so TracePrintLine measures and draws it,
            // producing an empty row one text line high.
            string stBlankLine = " ";

            // Only the measured width of this string matters; TracePrintLine never draws it.
            string stIndentText = "XXX";

            tplRetTracePrintLines.Add(new TracePrintLine(Strings.TraceSettings + ": "));
            tplRetTracePrintLines.Add(new TracePrintLine(stBlankLine));

            // ITraceRecord reference
            var trDesc = _trace.Record.Record;

            tplRetTracePrintLines.Add(new TracePrintLine(Strings.Record + " '" + _trace.MetaObject.Name + "':"));

            tplRetTracePrintLines.Add(new TracePrintLine(Strings.TriggerVariable + ": ",
                                                         PH.DisplayName(trDesc.stTriggerVariable),
                                                         stIndentText));

            string stTriggerEdge = String.Empty;

            // An edge value outside the four cases leaves the text empty.
            switch (trDesc.teTriggerEdge)
            {
                case TriggerEdge.tenNone:
                    stTriggerEdge = Strings.TextNone;
                    break;
                case TriggerEdge.tenPositive:
                    stTriggerEdge = Strings.TextPositive;
                    break;
                case TriggerEdge.tenNegative:
                    stTriggerEdge = Strings.TextNegative;
                    break;
                case TriggerEdge.tenBoth:
                    stTriggerEdge = Strings.TextBoth;
                    break;
                default:
                    break;
            }

            tplRetTracePrintLines.Add(new TracePrintLine(Strings.TriggerEdge + ": ",
                                                         stTriggerEdge, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.PostTrigger + ": ",
                                                         trDesc.uiPostTriggerSamples.ToString(), stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.TriggerLevel + ": ",
                                                         trDesc.stTriggerLevel, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.Task + ": ",
                                                         trDesc.stTaskName, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.RecordInEvery + ": ",
                                                         trDesc.uiEveryNCycles.ToString() + Strings.thCycle, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.RecordCondition + ": ",
                                                         trDesc.stCondition, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.BufferSize + ": ",
                                                         trDesc.uiBufferEntries.ToString(), stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.Comment + ": ",
                                                         trDesc.stComment, stIndentText));
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.GenerateVisuCode + ": ",
                                                         trDesc.bGenerateVisuCode.ToString(), stIndentText));

            string stVariables = string.Empty;
            // The names are joined with newlines into one value, so the whole list is a single
            // multi-line entry that moves to the next page as one block if it does not fit.
            foreach (ITraceVariable tvTraceVariable in trDesc.VariableList)
            {
                string stVariable = PH.DisplayName(tvTraceVariable.stVariableName);
                stVariables += stVariable + "\n";
            }
            tplRetTracePrintLines.Add(new TracePrintLine(Strings.Variables + ": ", stVariables, stIndentText));

            tplRetTracePrintLines.Add(new TracePrintLine(stBlankLine));
            tplRetTracePrintLines.Add(new TracePrintLine(stBlankLine));

            return tplRetTracePrintLines;
        }

        /// <summary>
        /// Always reports the full page as consumed. It returns true only on the first page when
        /// the description would not fit below the plot, so the plot takes the whole page and the
        /// description follows on the next.
        /// </summary>
        private bool PrintRecord(IPrintContext ctx, out int nConsumedHeight)
        {
            TraceRec tr = this._trace.Record;
            var trDesc = tr.Record; // ITraceRecord reference

            // Moving the origin to the page's top-left lets every helper draw in the zero-based
            // coordinates of _rectPage.
            ctx.Graphics.TranslateTransform(ctx.ThisPageRect.Left, (float)ctx.ThisPageRect.Top);

            _rectPage = new Rectangle(0,
                                      0,
                                      ctx.ThisPageRect.Width,
                                      ctx.ThisPageRect.Height);

            nConsumedHeight = _rectPage.Height;

            // Row height is measured from a sample with tall letters, descenders and a bar, so one
            // row fits any text in this font.
            _nTextHeight = (int)_g.MeasureString("GgXxYy|", _font, _rectPage.Width).Height;

            // The plot takes half the page plus 150 pixels; on a 1000-pixel page that is 650, and
            // the description starts one text row lower, at 670.
            int nGraphHeight = _rectPage.Height / 2 + 150;

            if (_bFirstPage == true)
            {
                // PageBreakNeeded has to run before PrintSignals because it clears the page after
                // its trial drawing.
                bool bBreakInGraph = PageBreakNeeded(trDesc, nGraphHeight);
                if (bBreakInGraph == true)
                {
                    nGraphHeight = _rectPage.Height;
                }

                PrintSignals(tr, nGraphHeight);

                if (bBreakInGraph == true)
                {
                    return true;
                }
            }

            // Once the plot is on an earlier page, the description starts at the top.
            int nDescTop = _bFirstPage ? nGraphHeight + _nTextHeight : 0;

            PrintDescription(trDesc, nDescTop);

            return false;
        }


        #endregion

        /// <summary>
        /// Builds the time axis and plot sheet for this page and draws them; the using blocks
        /// dispose both afterwards.
        /// </summary>
        private void PrintSignals(TraceRec tr, int nGraphHeight)
        {
            using (var tAxis = CreateTimeAxis(tr, nGraphHeight))
            {
                using (PlotSheet psSheet = CreatePlotSheet(tr, tAxis))
                {
                    PrintPlotSheet(_trace.Record, tAxis, psSheet, nGraphHeight);
                }
            }
        }

        /// <summary>
        /// Left offset of every axis and of the legend glyphs.
        /// </summary>
        const int BORDER_LEFT = 140;
        /// <summary>
        /// Distance from the bottom of the plot area up to the time axis.
        /// </summary>
        const int BORDER_BOTTOM = 75;
        /// <summary>
        /// Vertical gap between stacked diagrams.
        /// </summary>
        const int SPACER = 50;

        /// <summary>
        /// Example: page width 800 and plot height 650 put the time axis at (140, 575) with length
        /// 660.
        /// </summary>
        private PlotAxis CreateTimeAxis(TraceRec tr, int nGraphHeight)
        {
            Vector2 pos = new Vector2(BORDER_LEFT, nGraphHeight - BORDER_BOTTOM);
            double width = _rectPage.Width - BORDER_LEFT;

            return new PlotAxis(tr.TAxisConfig, pos, width, _driver);
        }

        private PlotSheet CreatePlotSheet(TraceRec tr, PlotAxis aT)
        {
            // Both axis kinds take their range and their fixed-spacing flag from the
            // AxisViewSettings stored in the axis config tag.
            var axisScaler = new FixedScaler(
                axis => GetAxisInterval(axis),
                axis => GetAxisInterval(axis),
                axis => GetFixedSpacing(axis),
                axis => GetFixedSpacing(axis));

            // The sheet spans the full page; the plot height only limits where the axes are
            // placed.
            var ps = new PlotSheet(new Vector2(_rectPage.Width, _rectPage.Height), axisScaler, _driver, true);
            ps.AddAxis(aT);

            int nDiagramCount = tr.Diagrams.Count();

            // With no diagrams, the sheet holds just the time axis.
            if (nDiagramCount == 0)
            {
                return ps;
            }

            // The space above the time axis, less the gaps, is shared out evenly among all
            // diagrams. Example: axis at y 575 with three diagrams gives (575 − 2·50) / 3 = 158
            // pixels each.
            int nDiagramHeight = (int)(aT.Pos.y - (nDiagramCount - 1) * SPACER) / nDiagramCount;

            int nY = 0;

            foreach (var d in tr.Diagrams)
            {
                PlotDiagram pd = null;

                foreach (var s in d.Signals)
                {
                    // Visibility is decided by the signal pane's view of the diagram.
                    if (s.IsVisible(m_signalPane.GetDiagram(d.Diagram)))
                    {
                        // The y-axis is anchored at the bottom of the diagram's slot.
                        var posAxis = new Vector2(BORDER_LEFT, nY + nDiagramHeight);

                        // A diagram and its y-axis are created on its first visible signal. A
                        // diagram with no visible signal adds nothing and does not advance nY, so
                        // its share of the height stays unused below the last diagram.
                        if (pd == null)
                        {
                            var axis = new PlotAxis(d.YAxisConfig, posAxis, nDiagramHeight, _driver);
                            pd = new PlotDiagram(d.PlotDiagramConfig, aT, axis, _driver, true);
                            nY += nDiagramHeight + SPACER;

                            ps.AddAxis(axis);
                            ps.AddDiagram(pd);
                        }
                        pd.AddPlot(s.PlotConfig);
                    }
                }
            }
            return ps;
        }

        /// <summary>
        /// Empty callback handed to the temporary cursor copies, which exist only to be drawn.
        /// </summary>
        private static void Nop()
        {
        }

        /// <summary>
        /// Scales the axes, then draws the sheet, the trigger lines and the cursors with
        /// high-quality smoothing, and restores the previous smoothing mode at the end.
        /// </summary>
        private void PrintPlotSheet(TraceRec tr, PlotAxis aT, PlotSheet ps, int nGraphHeight)
        {
            ps.ScaleAxes();
            SmoothingMode oldSmoothingMode = _g.SmoothingMode;
            _g.SmoothingMode = SmoothingMode.HighQuality;
            using (var d = new DrawContextWinForms(_g))
            {
                ps.Draw(d);
                
                // draw trigger cursor
                var lTriggerTimeStampHistory = tr.Status.alTriggerTimeStampHistory;
                // Without a trigger history, no trigger lines are drawn.
                if (lTriggerTimeStampHistory != null)
                {
                    using (var tpen = new Pen(Color.Black, 2))
                    {
                        // One vertical line per recorded trigger time, drawn on the microsecond
                        // time axis, so milliseconds are multiplied by 1000.
                        foreach (var fTriggerTime in lTriggerTimeStampHistory)
                        {
                            FPlotControl.DrawVLine(_g, 0, aT, tpen, tr.MicroSeconds ? fTriggerTime : fTriggerTime * 1000);
                        }
                    }
                }
            }

            // Draw F-Cursors
            using (Pen p = new Pen(Color.Black))
            {
                foreach (FCursor fc in _trace.FCursors)
                {
                    // Each editor cursor is copied to a pixel x converted from its axis value
                    // through the time axis and rounded. The selection state is copied so the copy
                    // draws alike, spanning y 0 to the plot height.
                    FCursor fcp = new FCursor((int)Math.Round(aT.AxisToGlobal(fc.GetXValue()).x), aT, Nop);
                    fcp.Selected = fc.Selected;
                    fcp.Draw(_g, p, 0, nGraphHeight);
                }
            }
            _g.SmoothingMode = oldSmoothingMode;
        }

        /// <summary>
        /// The axis config tag must hold AxisViewSettings; the range runs from dTMin to dTMax.
        /// </summary>
        private static Interval GetAxisInterval(PlotAxis aT)
        {
            AxisViewSettings avs = (AxisViewSettings)aT.Config.tag;
            return new Interval(avs.dTMin, avs.dTMax);
        }

        /// <summary>
        /// Reads the fixed tick spacing flag from the same AxisViewSettings tag.
        /// </summary>
        private static bool GetFixedSpacing(PlotAxis a)
        {
            var viewAxisConfig = (AxisViewSettings)a.Config.tag;
            return viewAxisConfig.bTickMarkFixedDistance;
        }

        /// <summary>
        /// Draws the legend, the trigger, the configuration and the comment from top to bottom,
        /// each step returning the Y for the next; the final Y is returned. PageBreakNeeded also
        /// calls it as a trial run.
        /// </summary>
        private int PrintDescription(ITraceRecord3 tr, int nDescTop)
        {
            int nCurrY = nDescTop;

            nCurrY = PrintLegend(tr, nCurrY);

            nCurrY = PrintTrigger(nCurrY);

            nCurrY = PrintRecordDescription(tr, nCurrY);

            nCurrY = PrintRecordComment(tr, nCurrY, _rectPage.Height);

            return nCurrY;
        }

        /// <summary>
        /// Trial-draws the description below the plot, then fills the page with white to wipe it.
        /// Returns true when the final Y lies past the page bottom; e.g. on a 1000-pixel page with
        /// a 650 plot and 20-pixel rows, a description ending beyond 1000 forces the break.
        /// </summary>
        private bool PageBreakNeeded(ITraceRecord3 tr, int nGraphHeight)
        {
            int nDistributionTop = nGraphHeight + _nTextHeight;

            int nCurrY = PrintDescription(tr, nDistributionTop);

            _g.Clear(Color.White);

            if (nCurrY > _rectPage.Top + _rectPage.Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty trigger text draws nothing and returns the same Y. Otherwise it advances by the
        /// text's wrapped height plus one spare row.
        /// </summary>
        private int PrintTrigger(int iY)
        {
            string stTrigger = _trace.GetTriggerText();
            if (stTrigger == "")
            {
                return iY;
            }
            var size = _g.MeasureString(stTrigger, _font, _rectPage.Width).ToSize().Height;
            _g.DrawString(stTrigger, _font, _brush, 0, iY);

            return iY + size + _nTextHeight;
        }

        /// <summary>
        /// One row per variable: a 75-pixel sample glyph at x 140 chosen by nGraphType, then the
        /// display name and any cursor value. Returns the Y below the last row plus two spare rows.
        /// </summary>
        private int PrintLegend(ITraceRecord tr, int iY)
        {
            int nSignalWidth = 75;
            int nSpacer = 3;
            int nMaxWidth = _rectPage.Width;
            
            PointF pos = new PointF(BORDER_LEFT, iY);

            foreach (ITraceVariable trv in tr.VariableList)
            {
                switch (trv.nGraphType)
                {
                    case 2:
                        {
                            // diagonal cross (grid)
                            int length = (int)(_nTextHeight * 0.15);
                            int space = 10;
                            int nCrossCount = nSignalWidth / (length + space);
                            using (Pen p = new Pen(new SolidBrush(Color.FromArgb(trv.nGraphColor)), 3))
                            {
                                PointF center = new PointF(pos.X + length, pos.Y + _nTextHeight / 2);
                                for (int x = 0; x < nCrossCount; x++)
                                {
                                    _g.DrawLine(p, (center.X - length), (center.Y - length),
                                                (center.X + length), (center.Y + length));

                                    _g.DrawLine(p, (center.X + length), (center.Y - length),
                                                (center.X - length), (center.Y + length));

                                    center.X += length + space;
                                }
                            }
                        }
                        break;
                    case 4:
                        {
                            // Step Line
                            int space = 10;
                            using (Pen p = new Pen(new SolidBrush(Color.FromArgb(trv.nGraphColor)), 5))
                            {
                                // Low left half, vertical rise at the middle, high right half,
                                // each kept 10 pixels inside the row.
                                _g.DrawLine(p, pos.X, pos.Y + _nTextHeight - space, pos.X + nSignalWidth / 2, pos.Y + _nTextHeight - space);
                                _g.DrawLine(p, pos.X + nSignalWidth / 2, pos.Y + _nTextHeight - space, pos.X + nSignalWidth / 2, pos.Y + space);
                                _g.DrawLine(p, pos.X + nSignalWidth / 2, pos.Y + space, pos.X + nSignalWidth, pos.Y + space);
                            }
                        }
                        break;
                    case 5:
                        {
                            // Scatter Plot
                            int length = (int)(_nTextHeight * 0.15);
                            int space = 10;
                            int nDotCount = nSignalWidth / (length + space);
                            using (var b = new SolidBrush(Color.FromArgb(trv.nGraphColor)))
                            {
                                PointF center = new PointF(pos.X + length, pos.Y + _nTextHeight / 2);
                                for (int x = 0; x < nDotCount; x++)
                                {
                                    _g.FillEllipse(b, center.X - 1, center.Y - 1, 5, 5);
                                    center.X += length + space;
                                }
                            }
                        }
                        break;
                    default:
                        {
                            // Straight line
                            // no breaks
                            using (Pen p = new Pen(new SolidBrush(Color.FromArgb(trv.nGraphColor)), 5))
                            {
                                // Any other graph type is shown as a solid horizontal line through
                                // the middle of the row.
                                _g.DrawLine(p, pos.X, pos.Y + _nTextHeight / 2, pos.X + nSignalWidth, pos.Y + _nTextHeight / 2);
                            }
                        }
                        break;
                }


                // When a cursor value exists, the name gets ": " and the value is drawn right
                // after the measured name.
                string stFCursor = _trace.GetFCursorValue(trv);

                string stSignalName = PH.DisplayName(trv.stVariableName);

                if (stFCursor != string.Empty)
                {
                    stSignalName += ": ";
                }

                _g.DrawString(stSignalName, _font, _brush, pos.X + nSignalWidth + nSpacer, pos.Y);
                int nSignalTextWidth = _g.MeasureString(stSignalName, _font, nMaxWidth).ToSize().Width;

                if (stFCursor != string.Empty)
                {
                    _g.DrawString(stFCursor, _font, _brush, pos.X + nSignalTextWidth + nSignalWidth + nSpacer, pos.Y);
                }

                pos.Y += _nTextHeight;
            }
            return (int)pos.Y + _nTextHeight * 2;
        }

        /// <summary>
        /// One row per setting, each prefixed with a tab and drawn without wrapping. The trigger
        /// variable is printed as stored here, unlike the documentation lines, which pass it
        /// through PH.DisplayName.
        /// </summary>
        private int PrintRecordDescription(ITraceRecord3 tr, int iY)
        {
            int nCurrY = iY;

            _g.DrawString(Strings.Configuration + ": ", _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;

            _g.DrawString("\t" + Strings.TriggerVariable + ": " + tr.stTriggerVariable, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;

            string stTriggerEdge = string.Empty;

            // An edge value outside the four cases prints an empty text.
            switch (tr.teTriggerEdge)
            {
                case TriggerEdge.tenNone:
                    stTriggerEdge = Strings.TextNone;
                    break;
                case TriggerEdge.tenPositive:
                    stTriggerEdge = Strings.TextPositive;
                    break;
                case TriggerEdge.tenNegative:
                    stTriggerEdge = Strings.TextNegative;
                    break;
                case TriggerEdge.tenBoth:
                    stTriggerEdge = Strings.TextBoth;
                    break;
                default:
                    break;
            }

            _g.DrawString("\t" + Strings.TriggerEdge + ": " + stTriggerEdge, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.PostTrigger + ": " + tr.uiPostTriggerSamples.ToString(), _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.TriggerLevel + ": " + tr.stTriggerLevel, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.Task + ": " + tr.stTaskName, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.RecordInEvery + ": " + tr.uiEveryNCycles.ToString() + Strings.thCycle, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.RecordCondition + ": " + tr.stCondition, _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.BufferSize + ": " + tr.uiBufferEntries.ToString(), _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;
            _g.DrawString("\t" + Strings.GenerateVisuCode + ": " + tr.bGenerateVisuCode.ToString(), _font, _brush, 0, nCurrY);
            nCurrY += _nTextHeight;

            return nCurrY;
        }

        /// <summary>
        /// The comment is wrapped into a rectangle right of the label that reaches the page bottom,
        /// and text beyond it is cut off by DrawString. The returned Y advances two rows whatever
        /// the comment's length.
        /// </summary>
        private int PrintRecordComment(ITraceRecord tr, int iY, int nPageHeight)
        {
            int nMaxWidth = _rectPage.Width;
            string stLabel = "\t" + Strings.Comment + ": ";
            int nLabelWidth = _g.MeasureString(stLabel, _font, nMaxWidth).ToSize().Width;
            RectangleF rect = new RectangleF(nLabelWidth, iY, nMaxWidth - nLabelWidth, nPageHeight - iY);
            _g.DrawString(stLabel, _font, _brush, 0, iY);
            _g.DrawString(tr.stComment, _font, _brush, rect);
            return iY + 2 * _nTextHeight;
        }
    }
    #endregion
    #endregion
}
