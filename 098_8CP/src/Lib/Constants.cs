/*
 * Holds one shared directory name, "licences", as a read-only static string.
 */
using System;

namespace CopyProtectorLib
{
    public class Constants
    {
        public static readonly String TARGET_LICENCES_DIR = "licences";
    }
}
