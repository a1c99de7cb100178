// Stand-in for SourceGrid2: helper that makes an editor for a value type.
using System;
using SourceGrid2.DataModels;

namespace SourceGrid2
{
    public static class Utility
    {
        /// <summary>A text-box editor that converts the typed text to <paramref name="type"/>.</summary>
        public static IDataModel CreateDataModel(Type type)
        {
            return new EditorTextBox(type);
        }
    }
}
