/*
 * Checks the shared helpers: tolerance windows, tolerance parsing, numeric utilities, parameter
 * defaults, message delivery by type, and complex dot products over vector quartets. The nested
 * Parameters class shows the default pattern, where EnsureDefaultValues writes each default with
 * overwriteValue false, so a value set earlier survives a later call. Each test builds its own
 * objects.
 */
using Welveza.Messaging;
using Welveza.Tools;
using Xunit;

namespace Welveza.Tests;

public class ToolsTests
{
    private class Parameters : ParametersBase
    {
        public override void EnsureDefaultValues()
        {
            SetParameter("charge", 2, overwriteValue: false);
            SetParameter("tolerance", Tolerance.Create(10, MassUnit.ppm), overwriteValue: false);
        }
    }

    [Fact]
    public void ToleranceWindowsAndMath()
    {
        // 10 ppm of 1000 is 0.01.
        var ppm = Tolerance.Create("10 ppm");
        // IsWithinTolerance returns 0 inside the window, -1 when the second value lies above it
        // and 1 when below: 1000.011 exceeds 1000 + 0.01, and 999.989 falls under 1000 - 0.01.
        Assert.Equal(0, ppm.IsWithinTolerance(1000, 1000.009));
        Assert.Equal(-1, ppm.IsWithinTolerance(1000, 1000.011));
        Assert.Equal(1, ppm.IsWithinTolerance(1000, 999.989));
        // A Da tolerance is absolute, so the mass passed in does not change it.
        Assert.Equal(0.5, Tolerance.Create(0.5, MassUnit.Da).GetTolerance(5000));

        // Interpolating between (1, 10) and (2, 20) at x = 1.5 gives 15.
        Assert.Equal(15, MathUtility.LinearInterpolationToFindY(1.5, 1, 10, 2, 20), 12);
        // y = 5 - (x - 2)^2 through x = 1, 2, 4.
        var fit = MathUtility.FitQuadraticAndFindVertex(1, 2, 4, 4, 5, 1);
        Assert.Equal(2, fit.vertexX, 9);
        Assert.Equal(5, fit.vertexY, 9);
        Assert.True(MathUtility.EqualWithinRelativeEpsilon(1e300, 1e300 * (1 + 1e-16)));
        // Ties go to the first maximum: b and c both hold 3, and b is returned.
        Assert.Equal("b", new[] { ("a", 1.0), ("b", 3.0), ("c", 3.0) }.FirstWithMax(x => x.Item2).Item1);
    }

    [Fact]
    public void ToleranceTextRoundTripsForEachUnit()
    {
        foreach (var tolerance in new[] { Tolerance.Create(10, MassUnit.PartsPerMillion), Tolerance.Create(0.5, MassUnit.Dalton) })
        {
            // ToString output must parse back to the same unit and value for both ppm and Da.
            var parsed = Tolerance.Create(tolerance.ToString());
            Assert.Equal(tolerance.Unit, parsed.Unit);
            Assert.Equal(tolerance.Value, parsed.Value);
        }

        // An unknown unit name makes Create throw TopDownException.
        Assert.Throws<TopDownException>(() => Tolerance.Create("10 furlongs"));
    }

    [Fact]
    public void ParametersKeepSetValuesUnlessOverwritten()
    {
        var parameters = new Parameters();
        // The default is already present after construction, before any explicit call to
        // EnsureDefaultValues.
        Assert.Equal(2, parameters.GetParameter<int>("charge"));

        parameters.SetParameter("charge", 3);
        parameters.EnsureDefaultValues();
        parameters.SetParameter("charge", 4, overwriteValue: false);
        // Neither EnsureDefaultValues nor a set with overwriteValue false replaces the explicit 3.
        Assert.Equal(3, parameters.GetParameter<int>("charge"));
        // 10 ppm of 1e6 is 10.
        Assert.Equal(10, parameters.GetTolerance("tolerance").GetTolerance(1e6), 9);
        // Reading a name that was never set throws TopDownException.
        Assert.Throws<TopDownException>(() => parameters.GetParameter<int>("missing"));
    }

    [Fact]
    public void MessengerDeliversByExactMessageType()
    {
        var messenger = new Messenger();
        var received = new List<string>();
        messenger.Register<StatusMessage>(this, m => received.Add(m.Message));

        IMessenger asInterface = messenger;
        asInterface.Send(new StatusMessage("started"));
        // No handler is registered for this type, so the message reaches nobody.
        asInterface.Send(new TotalSearchSpaceIncreasedMessage(5));
        // A handler for object does not receive a StatusMessage: delivery is by exact type.
        messenger.Register<object>(this, m => received.Add("object"));
        asInterface.Send(new StatusMessage("again"));

        Assert.Equal(new[] { "started", "again" }, received);
        Assert.True(asInterface.HasRecipientsForMessage<StatusMessage>());
        // Only StatusMessage counts as having a recipient; the object handler does not make other
        // types count.
        Assert.False(asInterface.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>());
    }

    [Fact]
    public void QuartetDotProductCountsEveryComplex()
    {
        // 22 complexes fill five vectors and half of a sixth, which is padded with NaN.
        var a = Enumerable.Range(1, 22).Select(k => new System.Numerics.Complex(k, 1)).ToArray();
        var b = Enumerable.Repeat(new System.Numerics.Complex(1, 0), 22).ToArray();
        // With b all ones the dot product is the sum of a: the real part is 1 + 2 + … + 22 = 253
        // and the imaginary part is 22 × 1 = 22, so the NaN padding must not leak into the result.
        Assert.Equal(new System.Numerics.Complex(253, 22), VectorUtility.DotProduct(a.AsSpan().ConvertToVectorQuartets(), b.AsSpan().ConvertToVectorQuartets()));
    }
}
