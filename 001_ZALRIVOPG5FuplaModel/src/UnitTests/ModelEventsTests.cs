/*
 * Tests how the model's ChangedDisplayableElements event behaves under EnableEvents with Suspend,
 * Discard and Emit. Before every test, Setup builds a model with exactly one block, one page and
 * one FBox and subscribes a handler. Each test moves the FBox while events are held back. The
 * handler fails the test if an event arrives while _eventsAllowed is false, and isEventRaised
 * confirms that an event did arrive once emitting is allowed.
 */
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
    [TestFixture]
    public class ModelEventsTests : IReportSender
    {
        private IFuplaModel _model;
        private bool _eventRaised;
        private bool _eventsAllowed = true;

        #region Report sender implementation

        /// <summary>
        /// Declared to satisfy IReportSender; this class never raises it.
        /// </summary>
        public event NewReportEventHandler NewReport;

        public void ThrowReport(Report report)
        {
            // Any report sent to this sender fails the test.
            Assert.Fail(@"Report received : {0}", report.LocalizedMessage);
        }

        #endregion

        [SetUp]
        public void Setup()
        {
            if (_model != null)
            {
                // The previous model's handler is removed, so an old model cannot call back into a
                // later test.
                disconnectTestModel(_model);
            }
            _model = createAndConnectTestModel();
        }

        #region Test model elements


        private IFuplaModel createAndConnectTestModel()
        {
            var result = new FuplaFile();

            // Each loop bound is 1, so the model has exactly one block, one page and one FBox, and
            // FirstOrDefault in the tests finds that box.
            for (int i = 0; i < 1; ++i)
            {
                var block = new FuplaBlock(result.SymbolMgr);
                Assert.IsTrue(result.AddElement(block, true));
                for (int j = 0; j < 1; j++)
                {
                    var page = new FuplaPage(result.SymbolMgr);
                    Assert.IsTrue(result.AddElement(block.Id, page, true));
                    for (int k = 0; k < 1; k++)
                    {
                        var fbox = new FBox(result.SymbolMgr, result, null, null);
                        Assert.IsTrue(result.AddElement(page.Id, fbox, true));
                    }
                }
            }
            // The handler is attached only after the elements are added, so building the model
            // does not trip the _eventsAllowed check.
            result.ChangedDisplayableElements += fileOnChangedDisplayableElements;

            return result;
        }

        private void disconnectTestModel(IFuplaModel model)
        {
            model.ChangedDisplayableElements -= fileOnChangedDisplayableElements;
        }

        private void fileOnChangedDisplayableElements(System.Collections.Generic.IDictionary<FuplaId, ChangeType> changes)
        {
            // A failed assertion here means an event was delivered while the test expected events
            // to be held back.
            Assert.IsTrue(_eventsAllowed, @"An event should NOT be raised now");
            _eventRaised = true;
        }

        private bool isEventRaised
        {
            get
            {
                if (!_eventRaised)
                {
                    return false;
                }
                // Reading the property clears the flag, so each check consumes one raised event.
                _eventRaised = false;
                return true;
            }
        }
        #endregion

        [Test]
        public void ModelEventsTest_SimpleSuspendEmit()
        {
            FBox fbox = _model.EnumerateElements<FBox>().FirstOrDefault();
            Assert.IsNotNull(fbox);
            _eventsAllowed = false;

            _model.EnableEvents(EventsMode.Suspend);
            fbox.SetPosition(new Point());
            _eventsAllowed = true;
            // A single Suspend needs only a single Emit to deliver the change held back during
            // SetPosition.
            _model.EnableEvents(EventsMode.Emit);
            Assert.IsTrue(isEventRaised, @"An event SHOULD be raised now");
        }
        [Test]
        public void ModelEventsTest_TripleSuspendEmit()
        {
            FBox fbox = _model.EnumerateElements<FBox>().FirstOrDefault();
            Assert.IsNotNull(fbox);
            _eventsAllowed = false;

            _model.EnableEvents(EventsMode.Suspend);
            _model.EnableEvents(EventsMode.Suspend);
            _model.EnableEvents(EventsMode.Suspend);

            fbox.SetPosition(new Point());

            // With three nested Suspend calls, the first two Emit calls must not deliver the
            // event; _eventsAllowed is still false, so any delivery would fail in the handler.
            _model.EnableEvents(EventsMode.Emit);
            _model.EnableEvents(EventsMode.Emit);

            _eventsAllowed = true;
            // Only the third Emit balances the three Suspend calls, so it is expected to deliver
            // the held-back change.
            _model.EnableEvents(EventsMode.Emit);
            Assert.IsTrue(isEventRaised, @"An event SHOULD be raised now");

            // This test unsubscribes itself; Setup unsubscribes again before the next test.
            disconnectTestModel(_model);
        }
        [Test]
        public void ModelEventsTest_SimpleDiscardEmit()
        {
            FBox fbox = _model.EnumerateElements<FBox>().FirstOrDefault();
            Assert.IsNotNull(fbox);
            _eventsAllowed = false;

            // Discard is expected to drop the change instead of holding it.
            _model.EnableEvents(EventsMode.Discard);
            fbox.SetPosition(new Point());
            // _eventsAllowed stays false here, so the test passes only if Emit does not deliver
            // the discarded change.
            _model.EnableEvents(EventsMode.Emit);
        }

        [Test]
        public void ModelEventsTest_TripleSuspendDiscardEmit()
        {
            FBox fbox = _model.EnumerateElements<FBox>().FirstOrDefault();
            Assert.IsNotNull(fbox);
            _eventsAllowed = false;

            _model.EnableEvents(EventsMode.Suspend);
            _model.EnableEvents(EventsMode.Suspend);
            // Discard is nested inside two Suspend calls; three Emit calls follow, and none of
            // them may deliver the change.
            _model.EnableEvents(EventsMode.Discard);

            fbox.SetPosition(new Point());

            _model.EnableEvents(EventsMode.Emit);
            _model.EnableEvents(EventsMode.Emit);
            _model.EnableEvents(EventsMode.Emit);
        }

        [Test]
        public void ModelEventsTest_TripleSuspendDiscardEmit_2()
        {
            FBox fbox = _model.EnumerateElements<FBox>().FirstOrDefault();
            Assert.IsNotNull(fbox);
            _eventsAllowed = false;

            _model.EnableEvents(EventsMode.Suspend);
            // Discard sits between two Suspend calls; the change is still expected to be dropped
            // after all three Emit calls.
            _model.EnableEvents(EventsMode.Discard);
            _model.EnableEvents(EventsMode.Suspend);
            fbox.SetPosition(new Point());

            _model.EnableEvents(EventsMode.Emit);
            _model.EnableEvents(EventsMode.Emit);
            _model.EnableEvents(EventsMode.Emit);
        }
    }
}
