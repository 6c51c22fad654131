/*
 * Draws a mass spectrum trace, either as connected profile lines or as sticks, or as a horizontal
 * colour-density band. The first segment lives in the base PeaksTrace, and each later SetPeaks
 * call adds a SegmentTrace to _extraSegments. The indexer, the lock and unlock methods and the
 * labelling methods all reach every segment. For the band, AllocateBandTable picks a band width in
 * mass units and a table length, FillBandTable stores the highest scaled intensity in each band,
 * and DrawBand paints each band through the ColorScaler. DrawBand merges runs of empty bands into
 * one zero-colour rectangle. All three read _massBand and _tableLength, so AllocateBandTable must
 * run before the other two.
 */
using System.Drawing;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.MassSpecPlot;

internal class SpectrumTrace : PeaksTrace
{
    public enum Style
    {
        Profile,
        Stick,
        Shade
    }

    /// <summary>
    /// Holds every segment after the first, so segment n (n ≥ 1) is at index n - 1 and the array
    /// length is NumberOfSegments - 1 once SetPeaks has run.
    /// </summary>
    private SegmentTrace[] _extraSegments = new SegmentTrace[0];

    private Style _style;
    /// <summary>
    /// Maps a band's scaled intensity (0 to 1 after FillBandTable) to a colour; the constructor
    /// defaults it to grey at zero and black at full.
    /// </summary>
    private readonly ColorScaler _colorScaler = new ColorScaler();
    private Color _profileColor;
    private Color _regularColor;
    private Color _saturatedColor;
    private Color _referenceColor;
    private Color _exceptionColor;

    private bool
        _enhanceDensity = false; // converts color scaling from an exponential changes to a square root change.

    private double _enhanceFactor; // user defined weighting factor for the density enhancement.

    private bool _doSegmentedDisplay; //false means normal display as when created.
    /// <summary>
    /// Width in mass units of one density band; AllocateBandTable sets it, and FillBandTable and
    /// DrawBand both use it so their bins line up.
    /// </summary>
    private double _massBand;
    /// <summary>
    /// Number of band entries; FillBandTable stops writing at this length.
    /// </summary>
    private int _tableLength;

    //******************************************************************************
    // Synopsis:	Construct an initialize a spectrum trace
    //******************************************************************************

    public SpectrumTrace()
    {
        _style = Style.Stick;
        _profileColor = Color.FromArgb(0, 0, 0);

        _colorScaler.ColorZero = Color.FromArgb(200, 200, 200);
        _colorScaler.ColorFull = Color.FromArgb(0, 0, 0);

        _regularColor = Color.FromArgb(0, 0, 0);
        _saturatedColor = Color.FromArgb(64, 64, 192);
        _referenceColor = Color.FromArgb(150, 50, 110);
        _exceptionColor = Color.FromArgb(210, 120, 30);
        NumberOfSegments = 0;
    }

    public GraphicMarkerList SpectrumTraceMarker
    {
        set => TraceMarker = value;
    }

    public IonMarkerList SpectrumTraceIonMarker
    {
        set => traceIonMarker = value;
    }

    internal Style SpectrumStyle
    {
        get => _style;
        set => _style = value;
    }

    public bool UseGrayScale
    {
        get => _colorScaler.IsGrayScale;
        set => _colorScaler.IsGrayScale = value;
    }

    public bool EnhanceDensity
    {
        get => _enhanceDensity;
        set => _enhanceDensity = value;
    }

    public double EnhanceFactor
    {
        get => _enhanceFactor;
        set => _enhanceFactor = value;
    }

    //******************************************************************************
    // Synopsis:	Get minimum and maximum mass in the trace (the X variable).
    //
    // Return	:	double - minimum/maximum coordinate in the trace
    //******************************************************************************

    public override double TraceMinimumXdata()
    {
        // In segmented display the X extent is the current view range rather than the extent of
        // the data.
        if (!DoSegmentedDisplay())
            return base.TraceMinimumXdata();

        return StartRange;
    }

    public override double TraceMaximumXdata()
    {
        if (!DoSegmentedDisplay())
            return base.TraceMaximumXdata();

        return EndRange;
    }

    public int SpectrumScanIndex
    {
        get => ScanIndex;
        set => ScanIndex = value;
    }

    public void SetProfileColor(Color profileColor)
    {
        _profileColor = profileColor;
    }

    //******************************************************************************
    // Synopsis:	Set the range colors for the density diagram.
    //				There are six colors that define the 5 levels of  relative
    //				intensity. The range above Zero Color, to ColorFull is divided 
    //				into levels determined by the points Color20, Color40, Color60,
    //				Color80.
    //******************************************************************************

    public void SetShadeColors(Color zeroColor, Color cr20Color, Color cr40Color, Color cr60Color, Color cr80Color,
        Color fullColor, bool grayScale, bool enhanceDensity, double enhanceFactor)
    {
        _colorScaler.ColorZero = zeroColor;
        _colorScaler.Color20 = cr20Color;
        _colorScaler.Color40 = cr40Color;
        _colorScaler.Color60 = cr60Color;
        _colorScaler.Color80 = cr80Color;
        _colorScaler.ColorFull = fullColor;
        _colorScaler.IsGrayScale = grayScale;
        _enhanceDensity = enhanceDensity;
        _enhanceFactor = enhanceFactor;
    }

    public void SetStickColors(Color regularColor, Color saturatedColor, Color referenceColor, Color exceptionColor)
    {
        _regularColor = regularColor;
        _saturatedColor = saturatedColor;
        _referenceColor = referenceColor;
        _exceptionColor = exceptionColor;
    }

    public override CursorRegion.CursorInputType TraceXValueType()
    {
        return CursorRegion.CursorInputType.CursorMass;
    }

    //***********************************************************************************
    // Accessors to access as segmented item behind the  neutral accessors each overridden
    // from TraceBase
    // COMMENTS:	Provide accessor, Locking and Unlocking to handle the types of requirements.
    //***********************************************************************************
    public override TraceBase this[int iSegment]
    {
        get
        {
            // With a single segment, every index resolves to this trace.
            if (NumberOfSegments == 1)
                return this;

            if (iSegment == 0)
                return this;

            // Segment 1 is _extraSegments[0], so a caller's index is shifted down by one.
            return _extraSegments[iSegment - 1];
        }
    }

    public override void LockBase()
    {
        base.LockBase();

        // Starts at 1 because base.LockBase has already handled segment 0.
        for (var index = 1; index < NumberOfSegments; ++index)
            _extraSegments[index - 1].LockBase();
    }

    public override void LockBase(double dLockToValue)
    {
        base.LockBase(dLockToValue);
        for (var index = 1; index < NumberOfSegments; ++index)
            _extraSegments[index - 1].LockBase(dLockToValue);
    }

    public override void UnlockBase()
    {
        base.UnlockBase();

        for (var index = 1; index < NumberOfSegments; ++index)
            _extraSegments[index - 1].UnlockBase();
    }

    public void SetDisplayMode(bool bDoSegmentedDisplay)
    {
        _doSegmentedDisplay = bDoSegmentedDisplay;
    }

    public override bool DoSegmentedDisplay()
    {
        return _doSegmentedDisplay;
    }

    public override void SetPeaks(PeaksPointArray pointArray)
    {
        // The count goes up before the branch. The first call stores peaks in the base trace, and
        // each later call grows _extraSegments by one entry. For example, on the third call
        // NumberOfSegments is 3, a new array of 2 is made, entry 0 is copied and entry 1 gets the
        // new SegmentTrace.
        NumberOfSegments++;
        if (NumberOfSegments == 1)
        {
            base.SetPeaks(pointArray);
        }
        else
        {
            var tempSegment = new SegmentTrace[NumberOfSegments - 1];

            // With exactly two segments there is no earlier extra segment to copy.
            if (NumberOfSegments >= 3)
                for (var index = 0; index < NumberOfSegments - 2; ++index)
                    tempSegment[index] = _extraSegments[index];

            // The new segment keeps a reference back to this trace as its master.
            tempSegment[NumberOfSegments - 2] = new SegmentTrace
            {
                m_masterTrace = this
            };

            _extraSegments = tempSegment;
            _extraSegments[NumberOfSegments - 2].SetPeaks(pointArray);
        }
    }

    //******************************************************************************
    // Synopsis:	Set the marking information
    //******************************************************************************

    public override void SetLabelling(bool labelWithPosition, int decimalPlaces, bool extraLabelMass, bool labelMarkers,
        bool labelBasePeak, double offset, bool rotateLabels, bool boxLabels, double minimumLabel)
    {
        base.SetLabelling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers, labelBasePeak, offset,
            rotateLabels, boxLabels, minimumLabel);
        // NumberOfSegments - 1 is the length of _extraSegments, so each extra segment gets the
        // same labelling as segment 0.
        for (var index = 0; index < NumberOfSegments - 1; ++index)
            _extraSegments[index].SetLabelling(labelWithPosition, decimalPlaces, extraLabelMass, labelMarkers,
                labelBasePeak, offset, rotateLabels, boxLabels, minimumLabel);
    }

    public override void SetExtraLabelling(int nLabelExtraPosition, double dLabelExtraValue)
    {
        base.SetExtraLabelling(nLabelExtraPosition, dLabelExtraValue);
        for (var index = 0; index < NumberOfSegments - 1; ++index)
            _extraSegments[index].SetExtraLabelling(nLabelExtraPosition, dLabelExtraValue);
    }

    //******************************************************************************
    // Synopsis:	Draw the trace in the form as current.
    //******************************************************************************
    public override void Draw(Graphics pDC)
    {
        // Nothing is drawn until the base trace has data.
        if (DataToPlot == null)
            return;
        for (var index = 0; index < NumberOfSegments; ++index)
        {
            var style = _style;

            // A profile needs two points to connect, so when this trace's data holds a single
            // point the segments are drawn as sticks. Style.Shade has no case in the switch below
            // and draws nothing here.
            if (style == Style.Profile && DataToPlot.Length == 1)
                style = Style.Stick;

            // Each segment takes this trace's font before it draws its labels.
            this[index].DrawFont = DrawFont;
            switch (style)
            {
                case Style.Profile:
                    ((PeaksTrace)this[index]).DrawConnected(pDC, _profileColor);
                    break;
                case Style.Stick:
                    ((PeaksTrace)this[index]).DrawLines(pDC, _regularColor, _saturatedColor, _referenceColor, _exceptionColor);
                    break;
            }
        }
    }

    //***********************************************************************************
    // Derived draw method to produce a intensity profile bar.
    // REMARKS
    // To increase or decrease the scaling of the color the flag and factor may be used.
    // _enhanceDensity - converts color scaling from linear to a square root scale for density enhancement.
    // _enhanceFactor  - user defined weighting factor for the density enhancement.
    //***********************************************************************************
    public double[] AllocateBandTable(Graphics graphics, bool create)
    {
        double[] bandTable = null;
        // The band width comes from how many mass units fit in a minimum band size measured in
        // pixels.
        var pixelWidth = RectangleRegion.Width;
        var dMassRange = EndRange - StartRange;

        int pixelSize;
        if (graphics.PageUnit == GraphicsUnit.Pixel)
        {
            // On pixel page units a band is a tenth of an inch wide, for example 9 pixels at 96
            // DPI. Any other page unit uses 2.
            pixelSize = (int)(graphics.DpiX * 0.1);
        }
        else
        {
            pixelSize = 2;
        }

        // Take a 900-pixel plot with 9-pixel bands. With a range of 50, 900 ≥ 450 gives a band of
        // 50*9/900 = 0.5 and a length of (int)(100 + 2.5) = 102. With a range of 1000, 900 <
        // 4500/2 takes the second branch: a band of 10 and a length of 102. A range of 150 fits
        // neither test, so the bands are one mass unit wide.
        if (pixelWidth > 0 && pixelWidth >= pixelSize * dMassRange)
        {
            _massBand = dMassRange * pixelSize / pixelWidth;
            // Adding 2.5 before truncating rounds the band count and leaves two spare entries for
            // the half-band offset at the start.
            _tableLength = (int)(dMassRange / _massBand + 2.5);
        }
        else if (pixelWidth > 0 && pixelWidth < pixelSize * dMassRange / 2.0)
        {
            _massBand = dMassRange * pixelSize / pixelWidth;
            _tableLength = (int)(dMassRange / _massBand + 2.5);
        }
        else
        {
            // With whole-unit bands, 100.2 to 250.2 rounds to 100 and 250, which gives 152
            // entries. A zero plot width also ends up here.
            _massBand = 1;
            var startInt = (int)(StartRange + 0.5);
            var endInt = (int)(EndRange + 0.5);
            _tableLength = endInt - startInt + 2;
        }

        // When create is false, only _massBand and _tableLength are refreshed and null is
        // returned.
        if (create)
        {
            bandTable = new double[_tableLength];
            bandTable.Initialize();
        }

        return bandTable;
    }

    public void FillBandTable(double[] bandTable)
    {
        var pointCount = DataToPlot.Length;
        var divPeak = GetScalingMode().IntensityRange;
        // With no intensity range to scale by, the table is left as it was.
        if (divPeak <= 0)
            return;

        // Taking the reciprocal lets each band's intensity be multiplied into a fraction of the
        // full intensity range.
        divPeak = 1 / divPeak;

        // A negative result means no peak at or after StartRange, and the table is left untouched.
        var firstPeak = DataToPlot.FindFirstPeak(StartRange);
        if (firstPeak < 0)
            return;

        // Bins match the bands DrawBand paints; one-unit bins are centred on integers, so 99.7
        // falls in the bin from 99.5 to 100.5.
        var beginMass = _massBand == 1 ? (int)(StartRange + 0.5) - 0.5 : StartRange - _massBand / 2;
        var binNumber = firstPeak;
        // When the amplifier holds data, each peak's intensity is multiplied by the factor for its
        // position; BeginPlot runs once before any Factor call.
        var isAmplified = Amplifier != null && Amplifier.Filled();

        if (isAmplified)
            Amplifier?.BeginPlot();

        // Bins here are as wide as the band width AllocateBandTable chose.
        for (var index = 0; beginMass < EndRange && binNumber < pointCount && index < _tableLength; ++index)
        {
            var nextMass = beginMass + _massBand;
            double color = 0.0;

            // binNumber carries over between bands, so each point lands in exactly one band. Any
            // points still left after EndRange are not used.
            while (binNumber < pointCount && DataToPlot[binNumber].Position < nextMass)
            {
                double peakColor = DataToPlot[binNumber].Intensity;

                if (isAmplified && Amplifier != null)
                    peakColor *= Amplifier.Factor(DataToPlot[binNumber].Position);

                // A band takes the tallest peak inside it, not the sum of its peaks.
                if (peakColor > color)
                    color = peakColor;

                ++binNumber;
            }

            color *= divPeak;

            // Keeps the larger of the stored value and this one, so several fills into the same
            // table hold each band's maximum.
            if (color > bandTable[index])
                bandTable[index] = color;

            beginMass = nextMass;
        }
    }

    public void DrawBand(Graphics graphics, double[] bandTable)
    {
        var zeroBand = new Rectangle();
        double massRange;
        var bandRect = DrawnRectangle.CreateRectangle(RectangleRegion.Left, RectangleRegion.Top, RectangleRegion.Right + 1,
            RectangleRegion.Bottom + 1);

        var pixelWidth = RectangleRegion.Width;
        massRange = EndRange - StartRange;

        // Builds the colour lookup from the density-enhancement settings before any ConvertToColor
        // call.
        _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor);

        // The zero rectangle always spans the full height of the plot; only its left and right
        // edges change.
        zeroBand = DrawnRectangle.UpdateTop(zeroBand, RectangleRegion.Top);
        zeroBand = DrawnRectangle.UpdateBottom(zeroBand, RectangleRegion.Bottom + 1);

        double massBeginning;
        // Uses the same starting mass as FillBandTable, so entry k of the table is the k-th band
        // drawn here.
        if (_massBand == 1)
            massBeginning = (int)(StartRange + 0.5) - 0.5;
        else
            massBeginning = StartRange - _massBand / 2;

        // Collapsing the right edge onto the left margin makes the first UpdateBandRect start at
        // the plot's left edge.
        bandRect = DrawnRectangle.UpdateRight(bandRect, RectangleRegion.Left);

        var massToPixel = pixelWidth / massRange;

        _colorScaler.CreateColorTable(_enhanceDensity, _enhanceFactor);

        var tableIndex = 0;
        var runOfZero = false;

        while (massBeginning < EndRange)
        {
            double nextMass = massBeginning + _massBand;
            bandRect = UpdateBandRect(bandRect, nextMass, massToPixel);

            // One table entry is read for each band painted, in order.
            var color = bandTable[tableIndex++];
            zeroBand = PlotBandPoint(zeroBand, bandRect, color, ref runOfZero, graphics);

            massBeginning = nextMass;
        }

        PlotRemainingZeros(zeroBand, runOfZero, graphics);
    }

    private Rectangle PlotBandPoint(Rectangle zeroBand, Rectangle bandRect, double color, ref bool runOfZero, Graphics graphics)
    {
        // A zero band opens a run of empty bands at its left edge if none is open. Nothing is
        // painted until the run ends.
        if (color == 0)
        {
            if (!runOfZero)
            {
                runOfZero = true;
                zeroBand = DrawnRectangle.UpdateLeft(zeroBand, bandRect.Left);
            }
        }
        else
        {
            // A non-empty band first closes any open run, painting grey up to its own left edge,
            // and then paints itself.
            if (runOfZero)
            {
                runOfZero = false;
                zeroBand = PlotZeroBand(zeroBand, bandRect, graphics);
            }

            PlotBandPoint(bandRect, color, graphics);
        }

        return zeroBand;
    }

    private Rectangle UpdateBandRect(Rectangle bandRect, double nextBand, double massToPixel)
    {
        // Each band starts where the last one ended. Its right edge is the pixel of the next
        // band's start plus one, clamped to one past the plot's right edge.
        bandRect = DrawnRectangle.UpdateLeft(bandRect, bandRect.Right);
        bandRect = DrawnRectangle.UpdateRight(bandRect,
            (int)((nextBand - StartRange) * massToPixel + RectangleRegion.Left) + 1);

        if (bandRect.Right > RectangleRegion.Right)
            bandRect = DrawnRectangle.UpdateRight(bandRect, RectangleRegion.Right + 1);

        return bandRect;
    }

    private void PlotBandPoint(Rectangle bandRect, double color, Graphics graphics)
    {
        // The ColorScaler splits the scaled intensity into red, green and blue parts for a solid
        // brush.
        _colorScaler.ConvertToColor(color, out var redPart, out var greenPart, out var bluePart);

        using Brush brush = new SolidBrush(Color.FromArgb(redPart, greenPart, bluePart));
        graphics.FillRectangle(brush, bandRect);
    }

    private Rectangle PlotZeroBand(Rectangle zeroBand, Rectangle bandRect, Graphics graphics)
    {
        zeroBand = DrawnRectangle.UpdateRight(zeroBand, bandRect.Left);
        using Brush brush = new SolidBrush(_colorScaler.ColorZero);
        graphics.FillRectangle(brush, zeroBand);
        return zeroBand;
    }

    private void PlotRemainingZeros(Rectangle zeroBand, bool runOfZero, Graphics graphics)
    {
        // Only a run of empty bands still open at the end of the loop needs painting.
        if (!runOfZero)
            return;

        // A trailing empty run is filled out to the plot's right edge.
        zeroBand = DrawnRectangle.UpdateRight(zeroBand, RectangleRegion.Right + 1);
        using Brush brush = new SolidBrush(_colorScaler.ColorZero);
        graphics.FillRectangle(brush, zeroBand);
    }
}
