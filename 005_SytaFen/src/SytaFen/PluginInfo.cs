/*
 * Attribute a plugin class can carry to describe itself; saPluginMng copies the fields of the
 * first one it finds into its plugin list.
 */
using System;

namespace SytaFen
{
  public class PluginInfo : Attribute
  {
    public string Name;
    public string MenuImage;
    public string Version;
    public string Author;
    public string Copyright;
    public string License;
    public string WebSite;
    public string Description;
    public string Active;

    /// <summary>
    /// A one-argument use picks this constructor, so Version becomes "1.0" and every other field,
    /// Active included, stays null.
    /// </summary>
    public PluginInfo(string aName)
    {
      Name = aName;
      Version = "1.0";
    }

    public PluginInfo(string aName, string aMenuImage = "", string aVersion = "", string aAuthor = "", string aCopyRight = "", 
      string aLicense = "", string aWebSite = "", string aDescription = "", bool aActive = true)
    {
      this.Name = aName;
      this.MenuImage = aMenuImage;
      this.Version = aVersion;
      this.Author = aAuthor;
      this.Copyright = aCopyRight;
      this.License = aLicense;
      this.WebSite = aWebSite;
      this.Description = aDescription;
      // Kept as the text "1" or "0"; GetPluginProp returns it unchanged.
      this.Active = aActive ? "1" : "0";
    }
  }
}
