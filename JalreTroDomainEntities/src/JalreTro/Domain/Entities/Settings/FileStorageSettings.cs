/*
 * A settings row holding StorageType as a plain integer.
 */
using System;

namespace JalreTro.Domain.Entities.Settings
{
    public class FileStorageSettings
    {
        public Guid Id { get; set; }
        public int StorageType { get; set; }
    }
}
