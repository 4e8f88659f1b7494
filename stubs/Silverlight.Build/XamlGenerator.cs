// Stands in for the Silverlight markup compiler: generates the .g.cs half of each
// XAML partial class (named-element fields plus InitializeComponent), from the
// .xaml files passed to the compiler as AdditionalFiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Silverlight.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly HashSet<string> Templates = new HashSet<string>
        {
            "DataTemplate", "ControlTemplate", "ItemsPanelTemplate", "HierarchicalDataTemplate",
        };

        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Shapes", "System.Windows.Documents", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Media.Effects", "System.Windows.Data", "System.Windows.Ink",
        };

        static readonly string[] SdkNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Controls.DataVisualization",
        };

        static readonly string[] TelerikNamespaces =
        {
            "Telerik.Windows.Controls", "Telerik.Windows.Controls.DragDrop",
            "Telerik.Windows.Controls.Navigation", "Telerik.Windows.Controls.ColorPicker",
            "Telerik.Windows",
        };

        /// <summary>What one .xaml file says, before looking anything up in the compilation.</summary>
        sealed class XamlFile
        {
            public string FileName;   // e.g. "TitleBar.xaml"
            public string ClassName;  // x:Class, e.g. "ArtHistoryFlashcards.TitleBar"
            public string RootName;   // the root element's x:Name, if any
            public List<NamedElement> Elements = new List<NamedElement>();
        }

        sealed class NamedElement
        {
            public string Name, XmlNamespace, LocalName;
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => Parse(t.Path, t.GetText(ct)))
                .Where(f => f != null);

            context.RegisterSourceOutput(files.Combine(context.CompilationProvider),
                (spc, pair) => Generate(spc, pair.Left, pair.Right));
        }

        static XamlFile Parse(string path, SourceText text)
        {
            if (text == null) return null;
            XElement root;
            try { root = XDocument.Parse(text.ToString()).Root; }
            catch (Exception) { return null; }   // not well-formed XML: skip quietly

            var cls = (string)root?.Attribute(XName.Get("Class", XamlNs));
            if (string.IsNullOrWhiteSpace(cls)) return null;

            var file = new XamlFile
            {
                FileName = Path.GetFileName(path),
                ClassName = cls.Trim(),
                RootName = (string)root.Attribute(XName.Get("Name", XamlNs)),
            };
            Collect(root, file);
            return file;
        }

        /// <summary>Adds every x:Name below <paramref name="parent"/>, not looking inside templates.</summary>
        static void Collect(XElement parent, XamlFile file)
        {
            foreach (var e in parent.Elements())
            {
                if (Templates.Contains(e.Name.LocalName)) continue;
                var name = (string)e.Attribute(XName.Get("Name", XamlNs));
                // Property elements (<Grid.RowDefinitions>) are not objects and carry no name.
                if (!string.IsNullOrEmpty(name) && !e.Name.LocalName.Contains("."))
                    file.Elements.Add(new NamedElement { Name = name, XmlNamespace = e.Name.NamespaceName, LocalName = e.Name.LocalName });
                Collect(e, file);
            }
        }

        static void Generate(SourceProductionContext spc, XamlFile file, Compilation compilation)
        {
            var type = compilation.GetTypeByMetadataName(file.ClassName);
            if (type == null || type.ContainingType != null || type.DeclaringSyntaxReferences.Length == 0) return;

            // Classes that are not partial everywhere, or that already hold their
            // generated half inline (e.g. TitleBar), are left alone.
            bool allPartial = type.DeclaringSyntaxReferences.All(r =>
                r.GetSyntax(spc.CancellationToken) is TypeDeclarationSyntax d &&
                d.Modifiers.Any(SyntaxKind.PartialKeyword));
            if (!allPartial || type.GetMembers("InitializeComponent").Length > 0) return;

            var fields = new List<KeyValuePair<string, string>>();   // name -> type
            var seen = new HashSet<string>();
            foreach (var e in file.Elements)
            {
                if (e.Name == file.RootName || !seen.Add(e.Name) || type.GetMembers(e.Name).Length > 0) continue;
                fields.Add(new KeyValuePair<string, string>(e.Name, ResolveType(compilation, e)));
            }

            var ns = type.ContainingNamespace.IsGlobalNamespace ? null : type.ContainingNamespace.ToDisplayString();
            var indent = ns == null ? "" : "    ";
            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/>");
            if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
            sb.AppendLine(indent + "partial class " + type.Name);
            sb.AppendLine(indent + "{");
            sb.AppendLine(indent + "    private bool _contentLoaded;");
            sb.AppendLine();
            foreach (var f in fields)
                sb.AppendLine(indent + "    internal " + f.Value + " " + f.Key + ";");
            if (fields.Count > 0) sb.AppendLine();
            sb.AppendLine(indent + "    [global::System.Diagnostics.DebuggerNonUserCode]");
            sb.AppendLine(indent + "    public void InitializeComponent()");
            sb.AppendLine(indent + "    {");
            sb.AppendLine(indent + "        if (_contentLoaded) return;");
            sb.AppendLine(indent + "        _contentLoaded = true;");
            sb.AppendLine(indent + "        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/"
                + compilation.AssemblyName + ";component/" + file.FileName + "\", global::System.UriKind.Relative));");
            foreach (var f in fields)
                sb.AppendLine(indent + "        " + f.Key + " = (" + f.Value + ")this.FindName(\"" + f.Key + "\");");
            sb.AppendLine(indent + "    }");
            sb.AppendLine(indent + "}");
            if (ns != null) sb.AppendLine("}");

            spc.AddSource(file.ClassName + ".g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        /// <summary>Maps an element's XML namespace and local name to a fully qualified CLR type name.</summary>
        static string ResolveType(Compilation compilation, NamedElement e)
        {
            foreach (var ns in CandidateNamespaces(e.XmlNamespace))
            {
                var t = compilation.GetTypeByMetadataName(ns + "." + e.LocalName);
                if (t != null) return t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            }
            // Unresolved: emit the best guess so the compile error names the missing type.
            return "global::" + CandidateNamespaces(e.XmlNamespace).First() + "." + e.LocalName;
        }

        static IEnumerable<string> CandidateNamespaces(string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var ns = xmlns.Substring("clr-namespace:".Length);
                var semi = ns.IndexOf(';');
                return new[] { (semi < 0 ? ns : ns.Substring(0, semi)).Trim() };
            }
            if (xmlns == "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk" ||
                xmlns == "http://schemas.microsoft.com/winfx/2006/xaml/presentation/toolkit" ||
                xmlns.StartsWith("http://schemas.microsoft.com/expression/blend/", StringComparison.Ordinal))
                return SdkNamespaces;
            if (xmlns == "http://schemas.telerik.com/2008/xaml/presentation")
                return TelerikNamespaces;
            // The presentation namespaces (winfx/2006/xaml/presentation, client/2007), and anything unknown.
            return PresentationNamespaces;
        }
    }
}
