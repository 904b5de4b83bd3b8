/*
 * Status values a DeepL translation call reports: success or exceeded quota.
 */
using System.Net.Sockets;
using System.Text.Json;

namespace drarenix.Tools;

public enum DeepLTranslateStatus {
	Ok,
	QuotaExceeded
}
