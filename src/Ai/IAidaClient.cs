/*
 * Describes an AI chat client that answers a sequence of chat messages, either streamed in pieces
 * or all at once.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelnoLia.Controls.Ai;
public interface IAidaClient
{
	/// <summary>
	/// Yields the reply as a series of string chunks.
	/// </summary>
	IAsyncEnumerable<string> StreamAsync(IEnumerable<AiChatMessage> messages, CancellationToken ct = default);
	Task<string> ChatAsync(IEnumerable<AiChatMessage> messages, CancellationToken ct = default);
}
