/*
 * Contract for a progress display that holds a cancellation token source, shows a title and two
 * text lines, and tracks a value against a maximum.
 */
using System.Threading;

namespace drarenix.Tools {
	/// <summary>
	/// Pluggable progress surface.
	/// </summary>
	public interface IProgressHandler {
		CancellationTokenSource? CancelTokens { get; set; }
		bool IsCancelled { get; }
		void SetTitle(string text);
		void UpdateText1(string text1);
		void UpdateText2(string text2);
		void Canceltask();
		void SetMaxValue(double value);
		void CloseProgress();
		void AddValue(double amt = 1);
		void SetValue(double value, bool ispercentage);
	}
}
