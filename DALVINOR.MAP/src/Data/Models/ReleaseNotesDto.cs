/*
 * One release-notes record: version, stage, platform, notes text, an active flag, and created and
 * modified times.
 */
using System;

namespace DALVINOR.MAP.Data.Models
{
    public class ReleaseNotesDto
    {
        public int Id { get; set; }

        public string? Version { get; set; }

        public string? Stage { get; set; }

        public string? Platform { get; set; }

        public string? ReleaseNotes { get; set; }

        public bool IsActive { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }
    }
}
