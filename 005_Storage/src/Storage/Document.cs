/*
 * Holds a document's title, enabled flag and tag list behind get and set methods.
 */
using System.Collections.Generic;

namespace Storage
{
  public class Document
  {
    /// <summary>
    /// Returns the stored list itself, so any change a caller makes also changes this document's
    /// tags.
    /// </summary>
    public List<string> GetTags()
    {
      return tags;
    }

    readonly List<string> tags = new List<string>();
    public string GetTitle()
    {
      return title;
    }

    public void SetTitle(string value)
    {
      title = value;
    }

    string title;
    public bool GetEnabled()
    {
      return enabled;
    }

    public void SetEnabled(bool value)
    {
      enabled = value;
    }

    bool enabled;
  }

}
