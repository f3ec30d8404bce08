/*
 * Declares two marker attributes, restricted to classes, that derive from PluginAttribute and add
 * no members of their own.
 */
using SolbeLor.Tools.PluginManagement.Attributes;
using System;

namespace SpectanoAnalyzerSuite.Common.Plugins.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportPluginAttribute : PluginAttribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class TestCellPluginAttribute : PluginAttribute { }
}
