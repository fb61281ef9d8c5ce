namespace JalreTro.Application.Common.Models;

/// <summary>
/// What a WelroNia log entry is about; its name is stored as the entry's reference.
/// </summary>
public enum WelroNiaLogReference
{
    WelroNiaSyncBatch
}
