// Build step: writes SytaFen.Resources.Ssms.resources, the menu bitmaps Resources_Ssms reads, as
// blank 16x16 placeholders (the art is not in the repo).
using System.Drawing;
using System.Resources;

static class MakeSsmsResources
{
  static void Main(string[] args)
  {
    using (ResourceWriter w = new ResourceWriter(args[0]))
      for (int i = 1; i < args.Length; i++)
        w.AddResource(args[i], new Bitmap(16, 16));
  }
}
