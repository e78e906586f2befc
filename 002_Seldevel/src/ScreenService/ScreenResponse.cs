/*
 * Carries a screen's HTML, serialized traits, editable settings and free-form working state across
 * a remoting boundary. The two object-valued members travel as JSON strings. BeforeSerialize fills
 * SerializedWorkingStateData and SerializedEditableSettings from the live objects, and
 * AfterDeserialize rebuilds the objects from those strings on the receiving side. A null object
 * becomes an empty string and an empty string becomes null again, so absence survives the round
 * trip.
 */
using MetaUI;
using Newtonsoft.Json;
using System;
using System.Dynamic;

namespace ScreenService
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass( Remoting.ConstructType.Serializable )]
    public class ScreenResponse : IScreenResponse
    {
        private string _HTML;
        public string HTML { get { return _HTML; } set { _HTML = value; } }

        private string _SerializedTraits;
        public string SerializedTraits { get { return _SerializedTraits; } set { _SerializedTraits = value; } }

        private string _SerializedEditableSettings;
        public string SerializedEditableSettings { get { return _SerializedEditableSettings; } set { _SerializedEditableSettings = value; } }

        private MetaSettings _EditableSettings;
        public MetaSettings EditableSettings { get { return _EditableSettings; } set { _EditableSettings = value; } }

        private string _SerializedWorkingStateData;
        public string SerializedWorkingStateData { get { return _SerializedWorkingStateData; } set { _SerializedWorkingStateData = value; } }

        private ExpandoObject _WorkingStateData;
        public ExpandoObject WorkingStateData { get { return _WorkingStateData; } set { _WorkingStateData = value; } }

        public void BeforeSerialize()
        {
            if (WorkingStateData != null)
            {
                // ExpandoObjectConverter writes the dynamic members as a plain JSON object; for
                // example, a member Step set to 2 becomes {"Step":2}.
                this.SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new Newtonsoft.Json.Converters.ExpandoObjectConverter());
            }
            else
            {
                this.SerializedWorkingStateData = string.Empty;
            }

            if (EditableSettings != null)
            {
                // MetaSettings.Serialize writes Aliases along with the settings tree, so the
                // receiver gets both.
                this.SerializedEditableSettings = EditableSettings.Serialize(false);
            }
            else
            {
                this.SerializedEditableSettings = string.Empty;
            }
        }

        public void AfterDeserialize()
        {
            if (!string.IsNullOrEmpty(SerializedWorkingStateData))
            {
                // The converter reads nested objects back as ExpandoObject. Integers come back as
                // long, so an int stored before serializing is a long afterwards.
                this.WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new Newtonsoft.Json.Converters.ExpandoObjectConverter());
            }
            else
            {
                this.WorkingStateData = null;
            }

            if (!string.IsNullOrEmpty(SerializedEditableSettings))
            {
                // MetaSettings.Deserialize also calls Init on the rebuilt tree.
                this.EditableSettings = MetaSettings.Deserialize(SerializedEditableSettings);
            }
            else
            {
                this.EditableSettings = null;
            }
        }
    }
}
