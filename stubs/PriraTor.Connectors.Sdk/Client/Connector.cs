// Stand-in for the host SDK's connector contracts: what a connector implements and what the host
// hands it.
using System;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult
    {
        Return,
        Exception
    }

    public interface IConnector
    {
        string Id { get; }
        string DisplayName { get; }
        string Description { get; }
        string DocumentationPath { get; }
        ActionResult Load(IContext context);
        ActionResult Heartbeat(IContext context);
        ActionResult Unload(IContext context);
        void RegisterActions(IContext context, IConnectorActions actions);
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
    }

    public class ReplacePlaceholderOptions
    {
        public bool IncludeSecurePlaceholders { get; set; }
    }

    public interface IContext : ILogger
    {
        string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null);
        void LogUserErrorMessage(string message);
    }

    public interface IConnectorActions
    {
        // Spelled as the host spells it.
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string display_name)
        {
            Id = id;
            DisplayName = display_name;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string Description { get; set; }
    }

    /// <summary>The host's references to imported documents.</summary>
    public interface IDocumentReferenceCollection
    {
    }
}
