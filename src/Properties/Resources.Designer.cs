namespace BelneLia.PIMS.AO.XLPTCViewer.Properties
{
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx, looked up in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("BelneLia.PIMS.AO.XLPTCViewer.Properties.Resources", typeof(Resources).Assembly);

        internal static string StartSearch
        {
            get { return resourceManager.GetString("StartSearch"); }
        }

        internal static string NotFound
        {
            get { return resourceManager.GetString("NotFound"); }
        }

        internal static string SearchingOn
        {
            get { return resourceManager.GetString("SearchingOn"); }
        }

        internal static string Import
        {
            get { return resourceManager.GetString("Import"); }
        }

        internal static string Export
        {
            get { return resourceManager.GetString("Export"); }
        }

        internal static string FilterFileFilter
        {
            get { return resourceManager.GetString("FilterFileFilter"); }
        }

        internal static string CalculatingSensitivity
        {
            get { return resourceManager.GetString("CalculatingSensitivity"); }
        }

        internal static string Succeeded
        {
            get { return resourceManager.GetString("Succeeded"); }
        }

        internal static string ReportFileFilter
        {
            get { return resourceManager.GetString("ReportFileFilter"); }
        }

        internal static string HtmlFileFilter
        {
            get { return resourceManager.GetString("HtmlFileFilter"); }
        }

        internal static string CannotOpen
        {
            get { return resourceManager.GetString("CannotOpen"); }
        }

        internal static string CannotSave
        {
            get { return resourceManager.GetString("CannotSave"); }
        }

        internal static string ExportFailed
        {
            get { return resourceManager.GetString("ExportFailed"); }
        }

        internal static string SaveChanges
        {
            get { return resourceManager.GetString("SaveChanges"); }
        }

        internal static string UnknownRecord
        {
            get { return resourceManager.GetString("UnknownRecord"); }
        }

        internal static string SwapNotFound
        {
            get { return resourceManager.GetString("SwapNotFound"); }
        }

        internal static string PivotRefused
        {
            get { return resourceManager.GetString("PivotRefused"); }
        }
    }
}
