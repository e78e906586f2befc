/*
 * Plain records that describe the kinds of alert actions and alert conditions that can be
 * registered. Each one holds an ID, a name, a path, a JSON package and file names for the editor,
 * meta and client script parts.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    public class AlertActionType
    {
        public string ID;
        public string Name;
        public string Path;
        public bool CloudAccessible;
        public JObject Package;
        /// <summary>
        /// Constructor is a factory that gives a new AlertAction each time it is called.
        /// </summary>
        public Func<AlertAction> Constructor;
        public string EditorIncludeFilename;
        public string MetaIncludeFilename;
        public string ClientJSFilename;
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AlertConditionType
    {
        public string ID;
        public string Name;
        public string Path;
        public JObject Package;
        /// <summary>
        /// Constructor makes a new AlertCondition, which is then set up through Init.
        /// </summary>
        public Func<AlertCondition> Constructor;
        public string EditorIncludeFilename;
        public string MetaIncludeFilename;
        public string ClientJSFilename;
    }
}
