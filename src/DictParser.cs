/*
 * Scans a byte stream line by line and turns the text before "::" on each line into upper-cased
 * index words. Each word goes to an IDictParserHandler together with the line's byte offsets. read
 * splits the bytes into lines and tracks offsets, and processLine strips bracketed spans and
 * splits the words. A false handler result for a line's last word stops reading.
 */
using System;
using System.IO;
using System.Text;

namespace dict {

	public class DictParser {

		private const int BUFLEN = 2048;

		private const string STARTLINE_IGNORE = "#.";
		private const string OPENING = "<({[&";
		private const string CLOSING = ">)}];";
		private const string INDEX_SEPARATOR = "::";
		private const string SEPARATORS = " \t.,;:/";

		private IDictParserHandler m_handler;

		public DictParser(IDictParserHandler handler) {
			m_handler = handler;
		}

		/// <summary>
		/// Returns true unless the handler returned false for the line's last word, because each
		/// call overwrites ok. Example: "foo (bar) baz, qux :: text" becomes "foo  baz, qux", which
		/// gives FOO, BAZ and QUX.
		/// </summary>
		private bool processLine(string s, long from, long to) {
			bool ok = true;
			if (s != null) {
				int i = s.IndexOf(INDEX_SEPARATOR);
				if (i != -1) {
					StringBuilder line = new StringBuilder(s.Substring(0, i).Trim());
					int len = line.Length;
					if (len > 0) {
						char c = line[0];
						if (STARTLINE_IGNORE.IndexOf(c) == -1) {
							bool again;
							// Each pass removes the first opening char and everything up to the
							// nearest closing char of any kind, so "(a]" also counts as a span. An
							// opener with no closer ends the loop.
							do {
								again = false;
								for (int p = 0; p < len; p++) {
									c = line[p];
									if (OPENING.IndexOf(c) != -1) {
										for (int k = p + 1; k < len; k++) {
											c = line[k];
											if (CLOSING.IndexOf(c) != -1) {
												again = true;
												line.Remove(p, k - p + 1);
												len = line.Length;
												break;
											}
										}
										break;
									}
								}
							} while (again);
							StringBuilder buf = new StringBuilder();
							len = line.Length;
							for (int p = 0; p < len; p++) {
								c = line[p];
								if (SEPARATORS.IndexOf(c) != -1) {
									if (buf.Length > 0) {
										if (m_handler != null) {
											string word = buf.ToString().ToUpper();
											ok = m_handler.addIndex(word, from, to);
										}
										buf.Length = 0;
									}
								}
								else
									buf.Append(c);
							}
							// Flushes the last word, which no separator ended.
							if (buf.Length > 0) {
								if (m_handler != null) {
									string word = buf.ToString().ToUpper();
									ok = m_handler.addIndex(word, from, to);
								}
							}
						}
					}
				}
			}
			return ok;
		}

		public void read(Stream input) {
			if (input != null) {
				byte[] buf = new byte[BUFLEN];
				byte[] line = new byte[BUFLEN];
				int llen = 0;
				// from is the line's first byte offset, and to ends at its terminating newline
				// byte. For "ab\ncd" the lines get (0,2) and then (3,5).
				long from = 0, to = 0;
				int len;
				while ((len = input.Read(buf, 0, buf.Length)) > 0) {
					for (int i = 0; i < len; i++) {
						byte b = buf[i];
						if (b == 0x0a || b == 0x0d) {
							if (llen > 0) {
								string s = DictEntryRef.DICT_ENCODING.GetString(line, 0, llen);
								llen = 0;
								// A false result from the handler ends the read.
								if (!processLine(s, from, to)) return;
							}
							from = to+1;
						}
						else {
							// Bytes beyond 2048 in one line are dropped.
							if (llen < BUFLEN) {
							line[llen] = b;
							llen++;
							}
						}
						to++;
					}
				}
				  if (llen > 0) {
					string s = DictEntryRef.DICT_ENCODING.GetString(line, 0, llen);
					processLine(s, from, to);
				 }
			}
		}
	}
}
