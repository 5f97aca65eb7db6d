/*
 * Trims a set of line segments against each other inside a selection rectangle. CreateCrossList
 * intersects every line with every other line, passes the raw cross points to the optional
 * callback, keeps only those inside the rectangle, orders them along the line and records which
 * endpoints lie inside. IsOtherTerminal tells whether a point coincides with the inner terminal
 * recorded for another line, so that point can be dropped. EnvelopeByRect reads these per-line
 * records, kept in input order, and emits the surviving pieces as LineIndex items tagged with the
 * source index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CadMath2D.Parameters;

namespace CadMath2D;

/// <summary>
/// Helper Methods for CadMath2D
/// </summary>
public static class TrimHelper
{
    /// <summary>
    /// Line segment produced by trimming, with the index of its source line.
    /// </summary>
    public class LineIndex
    {
        /// <summary>
        /// Start point.
        /// </summary>
        public readonly CadPoint P0;
        /// <summary>
        /// End point.
        /// </summary>
        public readonly CadPoint P1;
        /// <summary>
        /// Index of the source line.
        /// </summary>
        public readonly int Index;
        /// <summary>
        /// True when the whole line is trimmed away.
        /// </summary>
        public readonly bool IsRemoved;

        internal LineIndex(CadPoint p0, CadPoint p1, int index, bool isRemoved = false)
        {
            P0 = p0;
            P1 = p1;
            Index = index;
            IsRemoved = isRemoved;
        }
    }

    /// <summary>
    /// Classifies a line by whether each endpoint lies inside the sorted rectangle; None means no
    /// cross point with any other line fell inside it, whatever the endpoints.
    /// </summary>
    private enum TerminalType
    {
        None,
        P0InP1In,
        P0OutP1In,
        P0InP1Out,
        P0OutP1Out,
    }

    /// <summary>
    /// Per-line record built by CreateCrossList: P0 and P1 start as the line's endpoints, but an
    /// inside endpoint is replaced by a cross point (last for P0OutP1In, first for P0InP1Out, first
    /// and last for P0InP1In with at least two points); Cps holds the in-rectangle cross points in
    /// order along the line.
    /// </summary>
    private class LineXPoints(TerminalType ct, CadPoint p0, CadPoint p1, List<CadPoint> cps)
    {
        public TerminalType Ct = ct;

        public CadPoint P0 = p0;
        public CadPoint P1 = p1;
        public List<CadPoint> Cps = cps;
    }

    /// <summary>
    /// Trim lines by their cross points inside the track rectangle.
    /// </summary>
    /// <param name="lines">Lines to trim</param>
    /// <param name="trackRect">Rectangle selecting the part to trim</param>
    /// <param name="middleErase">true: erase the middle part of lines whose both ends are outside</param>
    /// <param name="action">Called with each line and its cross points before filtering</param>
    /// <returns>Remaining segments</returns>
    public static List<LineIndex> EnvelopeByRect(IReadOnlyList<LineParameter> lines, 
        CadRect trackRect, bool middleErase, Action<LineParameter, List<CadPoint>>? action = null)
    {
        var ln = new List<LineIndex>();

        var lps = new List<LineParameter>(lines);
        if (lps.Count == 0) return ln;

        // All containment tests in CreateCrossList use this sorted copy.
        var tr = trackRect.Copy();
        tr.Sort();

        // cptList[i] corresponds to lps[i], so i is also the source index written into each
        // LineIndex.
        var cptList = CreateCrossList(lps, tr, action);
        for (var i = 0; i < lps.Count; i++)
        {
            var data = cptList[i];
            // Only a line with both ends outside and middleErase set keeps every cross point;
            // otherwise points lying on another line's inner terminal are dropped, so the line is
            // not cut where a neighbour was itself trimmed.
            var crossPoints = (data.Ct == TerminalType.P0OutP1Out & middleErase) ?
                data.Cps :
                data.Cps.Where(x => !IsOtherTerminal(cptList, i, x)).ToList();

            // TerminalType.None matches no case, so a line with no cross point inside the
            // rectangle adds nothing to the result.
            switch (data.Ct)
            {
                case TerminalType.P0OutP1Out:
                case TerminalType.P0OutP1In:
                case TerminalType.P0InP1Out:
                case TerminalType.P0InP1In:
                {
                    // With two or more cross points the pieces outside the first and last are
                    // kept. Example: (0,0)-(10,0), both ends outside, middleErase set, crossed at
                    // x=3 and x=6, yields (0,0)-(3,0) and (6,0)-(10,0), erasing the middle.
                    if (crossPoints.Count >= 2)
                    {
                        var b0 = CadPoint.PointEQ(data.P0, crossPoints[0]);
                        var b1 = CadPoint.PointEQ(data.P1, crossPoints[^1]);

                        if (!b0)
                        {
                            ln.Add(new(data.P0.Copy(), crossPoints[0].Copy(), i));
                        }

                        if (!b1)
                        {
                            ln.Add(new(crossPoints[^1].Copy(), data.P1.Copy(), i));
                        }

                        // Both ends already sit on cross points, so nothing lies outside them; the
                        // whole line is reported, flagged IsRemoved only when more than two cross
                        // points remain.
                        if (b0 & b1)
                        {
                            // Mark removed
                            ln.Add(new(data.P0.Copy(), data.P1.Copy(), i, (crossPoints.Count > 2)));
                        }
                    }
                    else
                    {
                        // Fewer than two cross points: the recorded P0-P1 span is kept unless it
                        // has collapsed to a single point.
                        if (!CadPoint.PointEQ(data.P0, data.P1))
                        {
                            ln.Add(new(data.P0.Copy(), data.P1.Copy(), i));
                        }
                    }

                    break;
                }
            }
        }

        return ln;
    }

    private static List<LineXPoints> CreateCrossList(List<LineParameter> ss, CadRect tr, Action<LineParameter, List<CadPoint>>? action)
    {
        var cptList = new List<LineXPoints>();

        for (var i = 0; i < ss.Count; i++)
        {
            var s1 = ss[i];
            var cps = new List<CadPoint>();
            for (var j = 0; j < ss.Count; j++)
            {
                if (i == j) continue;

                var s2 = ss[j];
                // Pairs whose cross-point flag is None are skipped; the rectangle filter runs
                // after the callback, so action sees every cross point found.
                var cp = LineParameter.GetCrossPoint(s1, s2);
                if (cp.Flag == CrossPointHelper.CrossPointFlag.None) continue;
                cps.Add(cp.P);
            }

            action?.Invoke(s1, cps);

            cps.RemoveAll(x => !tr.Contains(x));

            if (cps.Count == 0)
            {
                // No cross point.
                cptList.Add(new(TerminalType.None, s1.P0, s1.P1, cps));
                continue;
            }

            if (!tr.Contains(s1.P0) && tr.Contains(s1.P1))
            {
                // P0 is out/P1 is in
                var dp = s1.P1 - s1.P0;
                // Orders cross points by their projection onto P0->P1, that is by position along
                // the line starting from P0.
                cps.Sort((a, b) => CadPoint.Dot(a - s1.P0, dp).CompareTo(CadPoint.Dot(b - s1.P0, dp)));

                var p = cps.Last();
                cptList.Add(new(TerminalType.P0OutP1In, s1.P0, p, cps));
            }
            else
                if (tr.Contains(s1.P0) && !tr.Contains(s1.P1))
            {
                // P0 is in, P1 is out
                var dp = s1.P1 - s1.P0;
                cps.Sort((a, b) => CadPoint.Dot(a - s1.P0, dp).CompareTo(CadPoint.Dot(b - s1.P0, dp)));

                var p = cps[0];
                cptList.Add(new(TerminalType.P0InP1Out, p, s1.P1, cps));
            }
            else
                if (!tr.Contains(s1.P0) && !tr.Contains(s1.P1))
            {
                // P0 is out, P1 is out
                cps.Sort((a, b) => (a - s1.P0).Hypot().CompareTo((b - s1.P0).Hypot()));

                cptList.Add(new(TerminalType.P0OutP1Out, s1.P0, s1.P1, cps));
            }
            else
            {
                // P0 is in, P1 is in
                var p0 = s1.P0;
                var p1 = s1.P1;
                // With fewer than two cross points both inside endpoints stay as they are.
                if (cps.Count >= 2)
                {
                    var dp = s1.P1 - s1.P0;
                    cps.Sort((a, b) => CadPoint.Dot(a - s1.P0, dp).CompareTo(CadPoint.Dot(b - s1.P0, dp)));
                    p0 = cps[0];
                    p1 = cps.Last();
                }
                cptList.Add(new(TerminalType.P0InP1In, p0, p1, cps));
            }
        }

        // Second pass drops the cross point used as this line's trimmed inner end when it
        // coincides with another line's inner terminal; IsOtherTerminal reads only Ct, P0 and P1,
        // which this loop never changes, so line order does not affect the result.
        for (var i = 0; i < cptList.Count; i++)
        {
            var data = cptList[i];
            switch (data.Ct)
            {
                case TerminalType.P0InP1Out:
                    if (data.Cps.Count > 0 && IsOtherTerminal(cptList, i, data.Cps[0]))
                    {
                        data.Cps.RemoveAt(0);
                    }
                    break;
                case TerminalType.P0OutP1In:
                    if (data.Cps.Count > 0 && IsOtherTerminal(cptList, i, data.Cps[^1]))
                    {
                        data.Cps.RemoveAt(data.Cps.Count - 1);
                    }
                    break;

                case TerminalType.P0InP1In:
                    if (data.Cps.Count > 0)
                    {
                        if (IsOtherTerminal(cptList, i, data.Cps[^1]))
                        {
                            data.Cps.RemoveAt(data.Cps.Count - 1);
                        }
                    }

                    if (data.Cps.Count > 0)
                    {
                        if (IsOtherTerminal(cptList, i, data.Cps[0]))
                        {
                            data.Cps.RemoveAt(0);
                        }
                    }
                    break;
            }
        }

        return cptList;
    }

    /// <summary>
    /// True when p equals, by PointEQ, the inner terminal recorded for another line: P0 of
    /// P0InP1Out, P1 of P0OutP1In, or either end of P0InP1In; records of other types never match.
    /// </summary>
    private static bool IsOtherTerminal(IReadOnlyList<LineXPoints> cptList, int current, CadPoint p)
    {
        // Exclude current line, and find out terminal.
        for (var i = 0; i < cptList.Count; i++)
        {
            if (i == current) continue;
            var cpt = cptList[i];
            if (cpt.Ct == TerminalType.P0InP1Out && CadPoint.PointEQ(p, cpt.P0)) return true;
            if (cpt.Ct == TerminalType.P0OutP1In && CadPoint.PointEQ(p, cpt.P1)) return true;
            if (cpt.Ct == TerminalType.P0InP1In && (CadPoint.PointEQ(p, cpt.P0) || CadPoint.PointEQ(p, cpt.P1))) return true;
        }

        return false;
    }
}
