/*
 * Receives index words with line byte offsets; false stops parsing.
 */
namespace dict {
	public interface IDictParserHandler {
		bool addIndex(string index, long from, long to);
	}
}
