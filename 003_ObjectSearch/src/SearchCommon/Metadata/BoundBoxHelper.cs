using System;
using System.Globalization;
using System.Xml;
using System.Windows;

namespace ObjectSearch.SearchCommon.Metadata
{
  class BoundBoxHelper
  {
    private double scaleX;
    private double scaleY;
    private bool   scaleAvailable;

    public void ExtractBoundingBoxScale(XmlNode node, XmlNamespaceManager namespaceManager)
    {
      XmlNode trans = node.SelectSingleNode("./tt:Transformation", namespaceManager);
      if (trans == null)
      {
        return;
      }

      trans = trans.SelectSingleNode("./tt:Scale", namespaceManager);
      if (trans == null)
      {
        return;
      }

      string sXScale = trans.Attributes?.GetNamedItem("x")?.Value;
      string sYScale = trans.Attributes?.GetNamedItem("y")?.Value;

      // Halves each scale factor read. A scale of 2 becomes 1, so a box edge of 0.5 maps to 0.5 in
      // the result. A missing or unparsable attribute keeps the last stored factor.
      if (sXScale != null && double.TryParse(sXScale, NumberStyles.Float, CultureInfo.InvariantCulture, out double xScale))
      {
        scaleX = Math.Abs(xScale) / 2;
      }

      if (sYScale != null && double.TryParse(sYScale, NumberStyles.Float, CultureInfo.InvariantCulture, out double yScale))
      {
        scaleY = Math.Abs(yScale) / 2;
      }

      // This is set even when neither attribute parses.
      this.scaleAvailable  = true;
    }

    public Rect GetBoundingBox(XmlNode node, XmlNamespaceManager namespaceManager)
    {
      Rect trackingBox = Rect.Empty;

      XmlNode box = node.SelectSingleNode("./tt:BoundingBox", namespaceManager);
      if (box != null)
      {
        // A missing or unparsable edge stays at -1; a right or bottom edge before its left or top
        // one leaves the result Rect.Empty.
        double x1 = -1, y1 = -1, x2 = -1, y2 = -1;

        string sval = box.Attributes?.GetNamedItem("left")?.Value;
        if (sval != null)
          double.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out x1);

        sval = box.Attributes?.GetNamedItem("top")?.Value;
        if (sval != null)
          double.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out y1);

        sval = box.Attributes?.GetNamedItem("right")?.Value;
        if (sval != null)
          double.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out x2);

        sval = box.Attributes?.GetNamedItem("bottom")?.Value;
        if (sval != null)
          double.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out y2);

        // With no scale read yet, the result stays Rect.Empty even when a BoundingBox node exists.
        if (scaleAvailable && x2 >= x1 && y2 >= y1)
        {
          trackingBox = new Rect();
          trackingBox.X = x1 * scaleX;
          trackingBox.Y = y1 * scaleY;
          // With left 0.2, right 0.6 and a halved scale of 1, the width is 0.4.
          trackingBox.Width = (x2 - x1) * scaleX;
          trackingBox.Height = (y2 - y1) * scaleY;
        }
      }

      return trackingBox;
    }
  }
}
