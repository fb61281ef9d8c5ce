namespace JalreTro.Application.Common.Models;

/// <summary>
/// Envelopes of a sync response: the overall outcome with a message and, for a batch, one item per
/// document.
/// </summary>
public static class Envelope
{
    public static Envelope<SyncResponseWelroNia> Instance(SyncResponseWelroNia payload, string message)
        => new(payload) { Message = message };

    public static Envelope<SyncResponseWelroNia> Instance(SyncResponseWelroNia payload, List<SyncResponseWelroNia> items, string message)
    {
        payload.Items = items;
        return new(payload) { Message = message };
    }
}
