/*
 * Checks the Angle type: conversion between degrees and radians, normalization into 0..360,
 * arithmetic, and tests of whether an angle lies in a range or on an arc.
 */
namespace CadMath2D.Tests;

public class AngleTests
{
    [Fact]
    public void ConvertsNormalizesAndTestsContainment()
    {
        Assert.Equal(Math.PI / 2, Angle.FromDeg(90).Rad, 12);
        Assert.Equal(180, Angle.FromRad(Math.PI).Deg, 12);
        Assert.Equal(135, Angle.FromVector(-1, 1).Deg, 12);

        var a = Angle.FromDeg(-30);
        Assert.Equal(330, a.NormalizeAngle().Deg, 12);
        Assert.Equal(-30, a.Deg);       // NormalizeAngle leaves the instance alone
        // Normalize works in place, so the same instance now reads 330.
        a.Normalize();
        Assert.Equal(330, a.Deg, 12);
        // Whole turns drop out, since 720 % 360 is 0.
        Assert.Equal(0, Angle.FromDeg(720).NormalizeAngle().Deg, 12);

        Assert.Equal(75, (Angle.FromDeg(30) + Angle.FromDeg(45)).Deg, 12);
        Assert.Equal(15, (Angle.FromDeg(30) / 2).Deg, 12);

        // The range 300..20 wraps past 0.
        Assert.True(Angle.FromDeg(10).IsAngleContained(Angle.FromDeg(300), Angle.FromDeg(20)));
        Assert.False(Angle.FromDeg(200).IsAngleContained(Angle.FromDeg(300), Angle.FromDeg(20)));
        // Start 300 with sweep 80 ends at 380, that is 20, so 350 and the end 20 are in and 30 is
        // out.
        Assert.True(Angle.FromDeg(350).IsAngleContainedInArc(Angle.FromDeg(300), Angle.FromDeg(80)));
        Assert.True(Angle.FromDeg(20).IsAngleContainedInArc(Angle.FromDeg(300), Angle.FromDeg(80)));
        Assert.False(Angle.FromDeg(30).IsAngleContainedInArc(Angle.FromDeg(300), Angle.FromDeg(80)));
    }

    [Fact]
    public void NormalizeArcAngleReversesAClockwiseSweep()
    {
        // 30° sweeping -90° covers 300°..30° anticlockwise.
        var start = Angle.FromDeg(30);
        var sweep = Angle.FromDeg(-90);
        // NormalizeArcAngle changes the two Angle objects it is given, and it returns true when it
        // reversed a clockwise sweep.
        Assert.True(Angle.NormalizeArcAngle(start, sweep));
        Assert.Equal(300, start.Deg, 12);
        Assert.Equal(90, sweep.Deg, 12);

        var start2 = Angle.FromDeg(400);
        var sweep2 = Angle.FromDeg(45);
        // A positive sweep is not reversed; only the start is normalized, from 400 to 40.
        Assert.False(Angle.NormalizeArcAngle(start2, sweep2));
        Assert.Equal(40, start2.Deg, 12);
        Assert.Equal(45, sweep2.Deg, 12);
    }
}
