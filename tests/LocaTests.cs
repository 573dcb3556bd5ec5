/*
 * Runs localisation lookups, tag replacement and the text component against LocaDB, and steps
 * BatchOperation queues through EngineLoop frames. xUnit builds a new instance for each test, so
 * the constructor and Dispose bracket every test: a fresh temporary data folder named in
 * SELVINIA_DATA, a reset loop, LocaDB initialised and English set. The batch tests log each task's
 * name into a list and compare it after chosen frame counts, which pins down when each kind of
 * task runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Optimizations;
using SelviNia.Settings;
using TMPro;
using UnityEngine;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// Localisation from the shipped CSV through LocaDB and the code that uses it (tags, the
    /// text components), and the order in which BatchOperation runs its tasks.
    /// </summary>
    [Collection("Engine")]
    public class LocaTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance and removed in Dispose.
        /// </summary>
        private readonly string dataFolder;

        public LocaTests()
        {
            // "N" writes the Guid as 32 digits without hyphens, so each folder name differs.
            dataFolder = Path.Combine(Path.GetTempPath(), "selvinia-loca-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            // Set before EngineLoop.Reset and LocaDB.Init so both run with it in place; the
            // variable is process-wide, and xUnit runs the classes of one collection one after
            // another, so no other "Engine" test changes it meanwhile.
            Environment.SetEnvironmentVariable("SELVINIA_DATA", dataFolder);
            EngineLoop.Reset();

            // What the engine does before the first scene ([RuntimeInitializeOnLoadMethod]).
            LocaDB.Init();
            CurrentSettings.SetLanguage(LocaLanguage.english);
        }

        public void Dispose()
        {
            // Restores English so a test that switched to German leaves nothing behind for the
            // next.
            CurrentSettings.SetLanguage(LocaLanguage.english);
            EngineLoop.Reset();
            try
            {
                // Deleted with its contents; an IOException is ignored, so cleanup never fails a
                // finished test.
                Directory.Delete(dataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        #region Loca
        // An unknown key without a fallback shows the key: MenuTests' J03 case.
        [Fact]
        public void MissingLanguage_FallsBackToEnglish_UnknownKey_ShowsTheFallback()
        {
            // French has no text for this key, so the English one comes back.
            Assert.Equal("Cancel", LocaDB.Get("ui_cancel", LocaLanguage.french));
            // For an unknown key the third argument is returned.
            Assert.Equal("fallback", LocaDB.Get("no_such_key", LocaLanguage.german, "fallback"));
            // Keys from config text are trimmed before the lookup.
            Assert.Equal("Nein", LocaDB.Get(" ui_no ", LocaLanguage.german));
        }

        [Fact]
        public void TypeTag_IsReplacedByTheTranslationOfItsId()
        {
            string text = LocaDB.Get("ui_multiplayer_score", LocaLanguage.german);
            Assert.Equal("{Points} Punkte", text);

            // A number as id is no key, so the number itself is inserted.
            LocaTag points = new LocaTag { locaID = "12", locaTagType = LocaTagType.Points };
            // ProcessText replaces the placeholder named by the tag type with the id, or with its
            // translation when the id is a key.
            Assert.Equal("12 Punkte", points.ProcessText(text));

            CurrentSettings.SetLanguage(LocaLanguage.german);
            LocaTag answer = new LocaTag { locaID = "ui_yes", locaTagType = LocaTagType.Points };
            // With German as the current setting ui_yes becomes Ja, so the tag follows the current
            // language, not the language of the text.
            Assert.Equal("Ja Punkte", answer.ProcessText(text));

            // A tag whose placeholder is absent leaves the text alone.
            LocaTag deck = new LocaTag { locaID = "ui_yes", locaTagType = LocaTagType.Deck };
            Assert.Equal(text, deck.ProcessText(text));
        }

        [Fact]
        public void StyleTag_WrapsTheReplacementInItsStyles()
        {
            string text = LocaDB.Get("ui_multiplayer_score", LocaLanguage.english);

            LocaTagStyle colored = new LocaTagStyle("7", LocaTagType.Points, Color.red);
            // Color.red is 1, 0, 0, so the inserted 7 is wrapped in <color=#FF0000>.
            Assert.Equal("<color=#FF0000>7</color> points", colored.ProcessText(text));

            LocaTagStyle bold = new LocaTagStyle
            {
                locaID = "7",
                locaTagType = LocaTagType.Points,
                locaStyles = new List<LocaStyleType> { LocaStyleType.Bold, LocaStyleType.color },
                color = Color.green,
            };
            // Styles wrap in list order: Bold gives <b>7</b> first, then color wraps that, so the
            // color tag ends up outermost.
            Assert.Equal("<color=#00FF00><b>7</b></color> points", bold.ProcessText(text));
        }

        [Fact]
        public void NotificationTags_AreRestyledForTheNotificationList()
        {
            var entry = new SelviNia.Gameplay.NotificationEntryData();
            entry.Update(SelviNia.Gameplay.NotificationType.General, "ui_multiplayer_score",
                new LocaTag[] { new LocaTag { locaID = "3", locaTagType = LocaTagType.Points } });
            // UpdateToColorStyle swaps the entry's tags for ones that use the ColorNotification
            // style; locaParams[0] is read after it.
            entry.UpdateToColorStyle();

            string text = LocaDB.Get(entry.messageLocaID, LocaLanguage.english);
            Assert.Equal("<style=\"ColorNotification\">3</style> points", entry.locaParams[0].ProcessText(text));
        }

        [Fact]
        public void TextComponent_LocalizesEachIdAndFollowsTheLanguage()
        {
            GameObject textObject = new GameObject("Text");
            textObject.AddComponent<TextMeshProUGUI>();
            TMPLocalization localization = textObject.AddComponent<TMPLocalization>();
            TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
            // One frame runs before SetLoca so the components have started.
            EngineLoop.RunFrames(1);

            // Several ids split by spaces and lines; words that are no id stay as written.
            localization.SetLoca("ui_yes ui_no\nui_cancel plain");
            Assert.Equal("Yes No\nCancel plain", text.text);

            localization.SetLoca("ui_multiplayer_score", new LocaTag[] { new LocaTag { locaID = "ui_ok", locaTagType = LocaTagType.Points } });
            // The tag's id ui_ok is translated, giving OK in place of {Points}.
            Assert.Equal("OK points", text.text);

            CurrentSettings.SetLanguage(LocaLanguage.german);
            // No new SetLoca: the component redraws the same id and tag in German when the
            // language changes.
            Assert.Equal("OK Punkte", text.text);

            // Ids written in brackets inside a text resolve as well.
            localization.SetLoca("[ui_yes] / [ui_no] [not_an_id]");
            Assert.Equal("Ja / Nein [not_an_id]", text.text);
        }
        #endregion Loca

        #region BatchOperation
        private static BatchTask Step(List<string> log, string name, BatchOperation.BatchTaskType type)
        {
            // The task only appends its name, so the log records the order in which tasks ran; the
            // type decides when.
            return new BatchBasicTask(() => log.Add(name), type);
        }

        [Fact]
        public void BatchOperation_RunsTasksInOrder_WaitingAFramePerUpdateTask()
        {
            var log = new List<string>();
            var tasks = new List<BatchTask>
            {
                Step(log, "a", BatchOperation.BatchTaskType.WaitForUpdate),
                Step(log, "b", BatchOperation.BatchTaskType.Immediate),
                Step(log, "c", BatchOperation.BatchTaskType.WaitForUpdate),
            };
            var operation = new BatchOperation(tasks, () => log.Add("done"));

            Batcher.AddBatchOperation(operation);
            // Adding starts the Batcher but runs nothing yet, since the first task waits for an
            // update.
            Assert.Empty(log);
            Assert.True(Batcher.Instance.IsRunning);

            EngineLoop.RunFrames(1);
            // The first frame runs a and then, without waiting, the Immediate b; c waits for the
            // next update.
            Assert.Equal(new[] { "a", "b" }, log);

            // RunUntil reports whether the condition held within 10 frames; the completion
            // callback is logged last.
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone, 10));
            Assert.Equal(new[] { "a", "b", "c", "done" }, log);
            Assert.False(Batcher.Instance.IsRunning);
        }

        [Fact]
        public void BatchOperation_InsertedTaskRunsNext_AndTheLastTaskStillRuns()
        {
            var log = new List<string>();
            var tasks = new List<BatchTask>
            {
                Step(log, "a", BatchOperation.BatchTaskType.WaitForUpdate),
                Step(log, "b", BatchOperation.BatchTaskType.WaitForUpdate),
                Step(log, "c", BatchOperation.BatchTaskType.WaitForUpdate),
            };
            var operation = new BatchOperation(tasks, () => log.Add("done"));
            Batcher.AddBatchOperation(operation);

            EngineLoop.RunFrames(1);
            Assert.Equal(new[] { "a" }, log);

            // Inserted after a ran, the new task runs before b, and b and c still both run.
            operation.InsertNewAtCurrentIndex(Step(log, "inserted", BatchOperation.BatchTaskType.Immediate));

            Assert.True(EngineLoop.RunUntil(() => operation.IsDone, 10));
            Assert.Equal(new[] { "a", "inserted", "b", "c", "done" }, log);
        }

        [Fact]
        public void BatchOperation_EmptyList_CompletesAtOnce()
        {
            bool completed = false;
            var operation = new BatchOperation(new List<BatchTask>(), () => completed = true);

            Batcher.AddBatchOperation(operation);

            // With no tasks the callback runs inside AddBatchOperation itself, and the Batcher is
            // idle again at once.
            Assert.True(completed);
            Assert.True(operation.IsDone);
            Assert.False(Batcher.Instance.IsRunning);

            bool asyncCompleted = false;
            var asyncOperation = new BatchOperation(new List<BatchTask>(), () => asyncCompleted = true, BatchOperation.BatchOperationExecutionType.Async);
            // An Async operation is started by Start instead of the Batcher; an empty one also
            // completes at once.
            asyncOperation.Start();
            Assert.True(asyncCompleted);
            Assert.True(asyncOperation.IsDone);
        }

        [Fact]
        public void Batcher_RunsQueuedOperationsOneAfterAnother()
        {
            var log = new List<string>();
            var first = new BatchOperation(new List<BatchTask>
            {
                Step(log, "first 1", BatchOperation.BatchTaskType.WaitForUpdate),
                Step(log, "first 2", BatchOperation.BatchTaskType.WaitForUpdate),
            }, () => log.Add("first done"));
            var second = new BatchOperation(new List<BatchTask>
            {
                Step(log, "second 1", BatchOperation.BatchTaskType.Immediate),
            }, () => log.Add("second done"));

            Batcher.AddBatchOperation(first);
            Batcher.AddBatchOperation(second);
            // The second operation waits in the queue until the first has finished, callback
            // included.
            Assert.False(second.Started);

            Assert.True(EngineLoop.RunUntil(() => second.IsDone, 20));
            Assert.Equal(new[] { "first 1", "first 2", "first done", "second 1", "second done" }, log);
        }

        [Fact]
        public void BatchOperation_FixedUpdateAndAsyncTasksKeepTheirOrder()
        {
            var log = new List<string>();
            var fixedOperation = new BatchOperation(new List<BatchTask>
            {
                new WaitForFixedUpdateBatchTask(),
                Step(log, "fixed 1", BatchOperation.BatchTaskType.WaitForFixedUpdate),
                Step(log, "fixed 2", BatchOperation.BatchTaskType.WaitForFixedUpdate),
            }, () => log.Add("fixed done"));
            Batcher.AddBatchOperation(fixedOperation);
            Assert.True(EngineLoop.RunUntil(() => fixedOperation.IsDone, 20));

            var asyncOperation = new BatchOperation(new List<BatchTask>
            {
                Step(log, "async 1", BatchOperation.BatchTaskType.WaitForUpdate),
                Step(log, "async 2", BatchOperation.BatchTaskType.Immediate),
                Step(log, "async 3", BatchOperation.BatchTaskType.WaitForUpdate),
            }, () => log.Add("async done"), BatchOperation.BatchOperationExecutionType.Async);
            // Started directly, the Async operation runs its tasks in list order over frames,
            // within a bound of 60.
            asyncOperation.Start();
            Assert.True(EngineLoop.RunUntil(() => asyncOperation.IsDone, 60));

            // The fixed operation finishes with its callback before the Async one begins, and each
            // keeps its own order.
            Assert.Equal(new[] { "fixed 1", "fixed 2", "fixed done", "async 1", "async 2", "async 3", "async done" }, log);
        }
        #endregion BatchOperation
    }
}
