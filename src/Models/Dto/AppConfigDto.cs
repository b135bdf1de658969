/*
 * Holds application settings: a minimum version to run, a cache invalidation flag, picture and
 * news storage paths, an intranet link and the last resource update date.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class AppConfigDto
    {
        public int MinVersionToRun { get; set; }
        public bool MustInvalidateCache { get; set; }
        public string NewsBlobPath { get; set; }
        public string ProfileImagePath { get; set; }
        public string IntranetUrl { get; set; }
        public string ArticlePicturePath { get; set; }
        public DateTime LastResourceUpdateDate { get; set; }
    }
}
