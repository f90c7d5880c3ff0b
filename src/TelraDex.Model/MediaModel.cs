/*
 * Describes one media item by id and local path, tied to a cheptel and an animal through separate
 * country code and number pairs.
 */
using System;

namespace TelraDex.Model
{
    public class MediaModel
    {
        public string Id { get; set; }
        public string LocalPath { get; set; }
        public string CodePaysCheptel { get; set; }
        public string NumeroCheptel { get; set; }
        public string CodePaysAnimal { get; set; }
        public string NumeroAnimal { get; set; }
        public DateTime? DateMedia { get; set; }
        public string Note { get; set; }
    }
}
