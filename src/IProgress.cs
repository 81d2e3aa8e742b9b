/*
 * Callbacks for reporting a progress percentage and a ready message.
 */
using System;

namespace dict {

	public interface IProgress {
		void progress(int perc);
		void ready(string msg);
	}
}
