/*
 * Plain data holder pairing an assembly name with its version text.
 */
using System;

namespace ExceptionTrackerDialog
{
    public class Assemblies
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
