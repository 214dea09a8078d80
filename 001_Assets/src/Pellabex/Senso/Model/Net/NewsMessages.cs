/*
 * Holds one serializable news entry: a numeric Id, a category locale id, a title and a content
 * string for each of twelve language suffixes, two image strings, a Link, DLS, and a Date kept as
 * a plain string. Nothing here selects a field by language.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
  [Serializable]
  public class NewsData
  {
    public uint Id;
    public string CategoryLocaleId;

    public string TitleEn;
    public string TitleEs;
    public string TitleFr;
    public string TitleDe;
    public string TitleIt;
    public string TitleTr;
    public string TitleRu;
    public string TitlePt;
    public string TitleKo;
    public string TitleJa;
    public string TitleZhSi;
    public string TitleZhTr;

    public string ContentEn;
    public string ContentEs;
    public string ContentFr;
    public string ContentDe;
    public string ContentIt;
    public string ContentTr;
    public string ContentRu;
    public string ContentPt;
    public string ContentKo;
    public string ContentJa;
    public string ContentZhSi;
    public string ContentZhTr;

    public string LargeImage;
    public string SmallImage;
    public string Link;
    public string DLS;
    public string Date;
  }
}
