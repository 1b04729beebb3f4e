// Stand-in for the host SDK's import action contracts.
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public interface IJobImportDocuments
    {
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings,
            IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder,
            out string returned_document_path, IDocumentReferenceCollection document_references);
    }

    public interface IRoutingImportDocuments
    {
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings,
            IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder,
            out string returned_document_path, IDocumentReferenceCollection document_references);
    }
}
