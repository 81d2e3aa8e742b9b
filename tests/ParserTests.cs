/*
 * Feeds text through DictParser with this class as handler, which records each call as WORD
 * from-to and returns m_answer to decide whether parsing goes on.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace dict.Tests {
   public class ParserTests : IDictParserHandler {
      private readonly List<string> m_added = new List<string>();
      private bool m_answer = true;

      public bool addIndex(string index, long from, long to) {
         m_added.Add(index + " " + from + "-" + to);
         return m_answer;
      }

      private void read(string text) {
         new DictParser(this).read(new MemoryStream(Encoding.ASCII.GetBytes(text)));
      }

      [Fact]
      public void HeadwordsAndOffsetsFollowTheFileRules() {
         // Lines starting with # or ., lines without ::, and bracketed or braced words give no
         // headwords; the rest split at spaces and punctuation and are uppercased, and a line's
         // range, such as 36-57, ends before its \r\n.
         read("# note :: x\n.dot :: x\nno separator\r\n"
            + "a (b) c/d,e; f.g :: h\r\n<x> {y} :: z\nlast::w");
         Assert.Equal(new[] {
            "A 36-57", "C 36-57", "D 36-57", "E 36-57", "F 36-57", "G 36-57",
            "LAST 72-79" }, m_added);
      }

      [Fact]
      public void AFalseAnswerEndsTheRead() {
         m_answer = false;
         read("one two :: x\nthree :: y\n");
         // Both headwords of the first line are still reported after the false answer; reading
         // stops before the next line.
         Assert.Equal(new[] { "ONE 0-12", "TWO 0-12" }, m_added);
      }
   }
}
