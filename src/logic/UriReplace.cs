namespace Precise
{
    /// <summary>
    /// Replace URL instances, that is used to prepend host names and resolve path to Uri's.
    /// </summary>
    public static class UriReplace
    {
        /// <summary>
        /// A map of strings of substitutions to apply for resolving interests from the file uri.
        /// </summary>
        /// <remarks>
        /// 
        /// <para>Usage should be the following:</para>
        /// 
        /// .. code-block:: xml
        /// 
        ///     &lt;uriReplace search="host://" replace="http://localhost:8080/host/" /&gt;
        ///     &lt;uriReplace search="data://" replace="http://localhost:8080/data/1.9/data_odyssey/" /&gt;
        ///     &lt;uriReplace search="spice-kernels://" replace="http://localhost:8080/data/3.0/spics/" /&gt;
        ///     &lt;uriReplace search="module://" replace="http://localhost:8080/client/modules/" /&gt;
        ///     &lt;uriReplace search="counts://" replace="http://localhost:8080/counts/" /&gt;
        ///     &lt;uriReplace search="timing://" replace="http://localhost:8080/host/timing.htm" /&gt;
        /// 
        /// </remarks>
        public static System.Collections.Hashtable uriReplace = new System.Collections.Hashtable();
        /// <summary>
        /// Every registered pair is applied in turn to the result of the previous replacement. The
        /// order is the Hashtable's enumeration order, not registration order. With an empty table
        /// the input comes back unchanged.
        /// </summary>
        public static string Apply(string original)
        {
            foreach (object searchKey in UriReplace.uriReplace.Keys)
            {
                string searchString = (string)searchKey;
                string replaceString = (string)UriReplace.uriReplace[searchKey];
                // Replace swaps every occurrence, not only a leading prefix.
                original = original.Replace(searchString, replaceString);
            }
            return original;
        }
    }
}
