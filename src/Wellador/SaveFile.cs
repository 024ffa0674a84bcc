using System;

namespace Wellador
{
    /// <summary>
    /// What is written to a save file or a cloud save: the data and when it was saved. A struct, so
    /// an empty save (default) has a null dateSaved rather than being null itself.
    /// </summary>
    [Serializable]
    public struct SaveFile<T>
    {
        /// <summary>
        /// DateTime.Now.ToString() at saving; null when there is no save.
        /// </summary>
        public string dateSaved;
        public T data;
    }
}
