/*
 * Stands for a page asked of the screen service: the page name, the request parameters and the
 * working state (both free-form objects), edited settings, and the asking platform. The object
 * members travel as JSON strings, as ScreenResponse's do.
 */
using System.Dynamic;
using MetaUI;
using Newtonsoft.Json;

namespace ScreenService
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ScreenRequest : IScreenRequest
    {
        public string Page { get; set; }
        public string SerializedEditableSettings { get; set; }
        public MetaSettings EditableSettings { get; set; }
        public string SerializedWorkingStateData { get; set; }
        public ExpandoObject WorkingStateData { get; set; }
        public string SerializedRequestParams { get; set; }
        public ExpandoObject RequestParams { get; set; }
        public string ClientPlatform { get; set; }
        public bool ForAlerts { get; set; }

        public void BeforeSerialize()
        {
            SerializedWorkingStateData = WorkingStateData != null ? JsonConvert.SerializeObject(WorkingStateData) : string.Empty;
            SerializedRequestParams = RequestParams != null ? JsonConvert.SerializeObject(RequestParams) : string.Empty;
            SerializedEditableSettings = EditableSettings != null ? JsonConvert.SerializeObject(EditableSettings) : string.Empty;
        }

        public void AfterDeserialize()
        {
            WorkingStateData = string.IsNullOrEmpty(SerializedWorkingStateData) ? null : JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData);
            RequestParams = string.IsNullOrEmpty(SerializedRequestParams) ? null : JsonConvert.DeserializeObject<ExpandoObject>(SerializedRequestParams);
            EditableSettings = string.IsNullOrEmpty(SerializedEditableSettings) ? null : JsonConvert.DeserializeObject<MetaSettings>(SerializedEditableSettings);
        }
    }
}
