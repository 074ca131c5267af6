using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    /// <summary>
    /// Static helper class that does conversion from .NET objects 
    /// to COM friendly objects.
    /// </summary>
    public static class UtilityConversion
    {
        /// <summary>
        /// Method that converts an object array to an array of
        /// Pure IDataObject objects.
        /// </summary>
        /// <param name="objectToConvert"> The input object[] </param>
        /// <param name="length"> The length of the new array </param>
        /// <param name="outArray"> The output IDataObject[] </param>
        public static void GetDataObjectArray(object[] objectToConvert,
                                               int length,
                                               IDataObject[] outArray)
        {
            // Only the first element's type is checked, and later elements that are not
            // IDataObject become null through as. Null, empty or mismatched input leaves outArray
            // untouched. length must not exceed either array's length, or indexing throws.
            if (objectToConvert != null &&
               objectToConvert.Length > 0 &&
               (objectToConvert[0] is IDataObject))
            {
                for (int index = 0; index < length; index++)
                {
                    outArray[index] = objectToConvert[index] as IDataObject;
                }
            }
        }

        /// <summary>
        /// Method that wraps an IDataObject in a jagged 2D array of IDataObject
        /// </summary>
        /// <param name="aDataObject">The input IDataObject</param>
        /// <returns>jagged 2D array with one row holding the single IDataObject.</returns>
        internal static IDataObject[][] GetAsDataObjectArrays(IDataObject aDataObject)
        {
            // Example: a single object d yields [[d]], with outer and inner lengths of 1.
            IDataObject[][] outerArray = new IDataObject[1][];
            outerArray[0] = new IDataObject[1];
            outerArray[0][0] = aDataObject;
            return outerArray;
        }

        /// <summary>
        /// Method that converts an object array to an array of
        /// Pure IBulkData objects.
        /// </summary>
        /// <param name="objectToConvert"> The input object[] </param>
        /// <param name="length"> The length of the new array </param>
        /// <param name="outArray"> The output IBulkData[] </param>
        public static void GetBulkDataArray(object[] objectToConvert,
                                               int length,
                                               IBulkData[] outArray)
        {
            // Same rules as GetDataObjectArray, applied to IBulkData: only the first element is
            // type-checked, and later mismatches become null.
            if (objectToConvert != null &&
               objectToConvert.Length > 0 &&
               (objectToConvert[0] is IBulkData))
            {
                for (int index = 0; index < length; index++)
                {
                    outArray[index] = objectToConvert[index] as IBulkData;
                }
            }
        }
    }
}
