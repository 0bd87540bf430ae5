/*
 * Data shapes for the update config, mapped from ini.conf and ini.txt: a version, host path,
 * launch file name and a list of files, each with a name, MD5, relative path and length.
 */
using System;
using System.Collections.Generic;

namespace _pelroNix
{
    public class JsonClass
    {
        public string Version { get; set; }
        public string HostPath { get; set; }

        public string UpdateHint { get; set; }
        public DateTime UpdateTime { get; set; }
        public List<FileMd5> Files { get; set; }
        public string StartFileName { get; set; }
    }
    public class FileMd5
    {
        public string Name { get; set; }
        public string Md5 { get; set; }
        public string Path { get; set; }
        public double Length { get; set; }
    }
}
