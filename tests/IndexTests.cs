/*
 * Tests building the index with DictImport and reading it with DictIndex, with Progress and
 * SlowSave receiving their reports. Each sink signals a ManualResetEvent from its callbacks, and
 * the test waits on it for at most 30 s before checking results. The form tests also use DICT,
 * NewDir and BuildIndex, and the assembly attribute runs all tests one after another.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dict.Tests {
   /// <summary>Records what an import or an index read reports.</summary>
   public class Progress : IProgress {
      public readonly ManualResetEvent Done = new ManualResetEvent(false);
      public string Message;
      public void progress(int perc) {}
      /// <summary>
      /// Message is stored before Done is set, so Wait never returns ahead of it.
      /// </summary>
      public void ready(string msg) { Message = msg; Done.Set(); }

      public string Wait() {
         Assert.True(Done.WaitOne(30000), "no ready within 30 s");
         return Message;
      }
   }

   public class IndexTests {
      public const string DICT = "house :: Haus\nmouse (small) :: Maus\ngreen house, garden :: Gartenhaus\n";

      public static string NewDir() {
         // A GUID in N format gives 32 hex digits with no hyphens, so each call gets a fresh
         // folder.
         string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      /// <summary>Writes DICT into a new folder; idxfile is the index path beside it.</summary>
      private static string newDict(out string idxfile) {
         string dir = NewDir();
         string dictfile = Path.Combine(dir, "dict.txt");
         idxfile = Path.Combine(dir, "dict.idx");
         File.WriteAllText(dictfile, DICT);
         return dictfile;
      }

      /// <summary>Imports DICT as the Load button does.</summary>
      public static string BuildIndex(out string message) {
         string idxfile;
         string dictfile = newDict(out idxfile);
         Progress p = new Progress();
         new DictImport(p, dictfile, idxfile).start();
         message = p.Wait();
         return idxfile;
      }

      private static DictIndex read(string idxfile) {
         Progress p = new Progress();
         DictIndex idx = new DictIndex(idxfile, p);
         // A successful read reports ready with a null message; a failure reports the error text.
         Assert.Null(p.Wait());
         return idx;
      }

      [Fact]
      public void LoadWritesTheIndex() {
         string message;
         string idxfile = BuildIndex(out message);
         Assert.StartsWith("Successfully created index", message);
         Assert.True(new FileInfo(idxfile).Length > 0);
      }

      /// <summary>Holds the import at the start of its save, for the test to stop it there.</summary>
      private class SlowSave : IProgress {
         public readonly ManualResetEvent Saving = new ManualResetEvent(false);
         public bool Reported;
         private int m_last;
         public void progress(int perc) {
            // The save's percentages start again below the parse's.
            if (perc < m_last && !Saving.WaitOne(0)) { Saving.Set(); Thread.Sleep(500); }
            m_last = perc;
         }
         public void ready(string msg) { Reported = true; }
      }

      [Fact]
      public void StoppingTheSaveLeavesNoIndex() {
         string idxfile;
         SlowSave p = new SlowSave();
         DictImport import = new DictImport(p, newDict(out idxfile), idxfile);
         import.start();
         Assert.True(p.Saving.WaitOne(30000), "the save did not start");
         import.stop();
         // A stopped save leaves no index file and never calls ready.
         Assert.False(File.Exists(idxfile));
         Assert.False(p.Reported);
      }

      [Fact]
      public void ExactSearchGivesTheWholeLines() {
         string message;
         DictIndex idx = read(BuildIndex(out message));
         // Lookup ignores case, and an unknown word gives null.
         Assert.Equal(new[] { "house :: Haus", "green house, garden :: Gartenhaus" }, idx.get("House"));
         Assert.Null(idx.get("cat"));
         idx.Dispose();
      }

      [Fact]
      public void RegularExpressionSearchGivesTheWholeLines() {
         string message;
         DictIndex idx = read(BuildIndex(out message));
         Assert.Equal(new[] { "mouse (small) :: Maus" }, idx.getre("^mo"));
         // The anchors fit the headword mouse, not the full line, which ends in Maus.
         Assert.Equal(new[] { "mouse (small) :: Maus" }, idx.getre("^m\\w+e$"));
         // No match gives an empty result, whereas get gives null.
         Assert.Empty(idx.getre("^cat"));
         idx.Dispose();
      }

      [Fact]
      public void AMissingIndexReportsItsError() {
         Progress p = new Progress();
         new DictIndex(Path.Combine(NewDir(), "none.idx"), p);
         Assert.Contains("FileNotFoundException", p.Wait());
      }
   }
}
