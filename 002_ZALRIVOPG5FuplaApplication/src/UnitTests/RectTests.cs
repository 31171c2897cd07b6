/*
 * Checks the ordering produced by RectHelper.SquareDistanceFromBorder and
 * RectHelper.SquareDistanceFromCenter against one reference rectangle. Four other rectangles are
 * placed around it so that both measures must fall strictly in the order testRect2, testRect3,
 * testRect4, testRect6; only that ordering is asserted, never exact values.
 */
using System;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    [TestFixture]
    public class RectTests : IReportSender
    {
        public event NewReportEventHandler NewReport;
        public void ThrowReport(Report report)
        {
            Assert.Fail("Report received : {0}", report.LocalizedMessage);
        }

        [Test]
        public void Rect_SquareDistanceFromBorder()
        {
            Rect testRect1 = new ZALRIVO.PG5.Fupla.Services.BasicTypes.Rect(40, 45, 20, 10);

            Rect testRect5 = new Rect(35, 50, 20, 10);
            // A rectangle overlapping the reference must give exactly zero; the center test has no
            // such overlap case.
            Assert.IsTrue(RectHelper.SquareDistanceFromBorder(testRect1, testRect5) == 0, "An overlaping rectangle should have a square distance of 0 from the reference");


            Rect testRect2 = new Rect(0, 0, 20, 10);
            Rect testRect3 = new Rect(75, 0, 20, 10);
            Rect testRect4 = new Rect(0, 70, 20, 10);
            Rect testRect6 = new Rect(65, 70, 20, 10);

            // Each assertion compares against the previous distance, so one wrong value breaks the
            // ordering check that follows it.
            Int64 dist2 = RectHelper.SquareDistanceFromBorder(testRect1, testRect2);
            Assert.IsTrue(dist2 > 0);

            Int64 dist3 = RectHelper.SquareDistanceFromBorder(testRect1, testRect3);
            Assert.IsTrue(dist2 > dist3);

            Int64 dist4 = RectHelper.SquareDistanceFromBorder(testRect1, testRect4);
            Assert.IsTrue(dist3 > dist4);

            Int64 dist6 = RectHelper.SquareDistanceFromBorder(testRect1, testRect6);
            Assert.IsTrue(dist4 > dist6);
        }

        [Test]
        public void Rect_SquareDistanceFromCenter()
        {
            Rect testRect1 = new Rect(40, 45, 20, 10);
            Rect testRect2 = new Rect(0, 0, 20, 10);
            Rect testRect3 = new Rect(75, 0, 20, 10);
            Rect testRect4 = new Rect(0, 70, 20, 10);
            Rect testRect6 = new Rect(65, 70, 20, 10);

            // Uses the same reference and the same four rectangles as the border test, so both
            // measures must rank them identically.
            Int64 dist2 = RectHelper.SquareDistanceFromCenter(testRect1, testRect2);
            Assert.IsTrue(dist2 > 0);

            Int64 dist3 = RectHelper.SquareDistanceFromCenter(testRect1, testRect3);
            Assert.IsTrue(dist2 > dist3);

            Int64 dist4 = RectHelper.SquareDistanceFromCenter(testRect1, testRect4);
            Assert.IsTrue(dist3 > dist4);

            Int64 dist6 = RectHelper.SquareDistanceFromCenter(testRect1, testRect6);
            Assert.IsTrue(dist4 > dist6);
        }
    }
}
