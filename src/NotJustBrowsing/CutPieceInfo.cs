/*
 * Records one HTML element cut from a web page: its markup, tag, id, style, size, page URL and
 * domain, its position on the page, and where it is placed in the collection. SetHtmlElement
 * captures these fields from a live HtmlElement and then rewrites relative URLs in the markup into
 * absolute ones based on the page's domain. WriteData and ReadData save and restore the plain
 * fields in one fixed order. The live element reference is kept only in memory. StopWatch measures
 * an access duration in milliseconds, and CompareTo uses that duration to order pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace NotJustBrowsing
{
    public class CutPieceInfo : IComparable, IDisposable
    {
        private string domainStr;       //stores domain to better identify site
        private string outerHtmlStr;    //stores outerhtml of the element
        private string docUrlStr;       //stores url of the document
        private string altStr;
        private string styleStr;        //stores style of element
        private string tagStr;          //stores tag of element
        private string elementID;       //id of element selected

        /// <summary>
        /// Starts at (-1,-1) and keeps that value until SetHtmlElement, CopyCpiInfo or ReadData
        /// assigns it.
        /// </summary>
        private Point srcPt;            //pt on doc
        private Point dstPt;            //pt on collection

        private Size size;              //height and width

        /// <summary>
        /// Each instance has its own Random, used only to produce the check value that WriteData
        /// writes.
        /// </summary>
        Random rNrGen;

        /// <summary>
        /// Set in milliseconds by StopWatch(false), saved by WriteData, and used as the sort key by
        /// CompareTo.
        /// </summary>
        int access_duration;
        DateTime start_time;
        DateTime finish_time;

        //HtmlElement is not a base type, so use only in session and not in files 
        HtmlElement html_elmnt;

        #region PUBLIC Functions

        // Default Constructor
        public CutPieceInfo()
        {
            domainStr   = outerHtmlStr = docUrlStr 
                        = altStr    = styleStr   = tagStr   = elementID = "";

            srcPt = new Point(-1, -1);
            dstPt = new Point(0, 0);

            rNrGen = new Random();
            access_duration = 0;
            start_time = new DateTime(0);
            finish_time = new DateTime(0);
            html_elmnt = null;
        }

        #region IComparable Members
        /// <summary>
        /// Orders pieces by access duration, ascending. For example, 300 ms compared with 120 ms
        /// returns 180, so the first piece sorts after the second. Any argument that is not exactly
        /// CutPieceInfo throws ArgumentException.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj.GetType() == typeof(CutPieceInfo))
            {
                return (this.access_duration - (obj as CutPieceInfo).access_duration);
            }
            else
                throw new ArgumentException("wrong object");
        }
        #endregion

        public void SetElementID(string id_str)
        {
            if (id_str != null)
                elementID = string.Copy(id_str);
        }

        public string GetElementID()
        {
            return elementID;
        }

        public void SetType(string tag_str)
        {
            if (tag_str != null)
                tagStr = string.Copy(tag_str);
        }

        /// <summary>
        /// Hides object.GetType on CutPieceInfo-typed references and returns the tag name;
        /// CompareTo calls GetType on an object-typed reference, so it still gets the runtime Type.
        /// </summary>
        public string GetType()
        {
            return tagStr;
        }

        private void SetAlt(string alt_str)
        {
            if (alt_str != null)
                altStr = string.Copy(alt_str);
        }

        public string GetAlt()
        {
            return altStr;
        }

        public void SetDocUrl(string doc_url_str)
        {
            if (doc_url_str != null)
                docUrlStr = string.Copy(doc_url_str);
        }

        public string GetDocUrl()
        {
            return docUrlStr;
        }

        public string GetDocLocation()
        {
            short index = (short)docUrlStr.LastIndexOf("/");
            return string.Copy(docUrlStr.Substring(0, index));
        }

        private void SetOuterHtml(string oHtml_str)
        {
            if (oHtml_str != null)
                outerHtmlStr = string.Copy(oHtml_str);
        }

        private string GetOuterHtml(HtmlElement elmnt)
        {
            string oHtml = elmnt.OuterHtml;
            if (!oHtml.Contains("http://"))
            {
                int index = oHtml.IndexOf("src=\"");
                int slash_index = oHtml.IndexOf("src=\"/");
                if (index != -1)
                {
                    // The slash goes in first and the domain is then inserted at the same index,
                    // which places the domain in front of the slash.
                    if (slash_index == -1)
                        oHtml = oHtml.Insert(index + 5, "/");
                    oHtml = oHtml.Insert(index + 5, "http://" + elmnt.Document.Domain);
                }
            }
            return oHtml;
        }

        public string GetOuterHtml()
        {
            return outerHtmlStr;
        }

        public void SetDomain(string domain_str)
        {
            if (domain_str != null)
                domainStr = string.Copy(domain_str);
        }

        public string GetDomain()
        {
            return domainStr;
        }

        private void SetStyle(string style_str)
        {
            if (style_str != null)
                styleStr = string.Copy(style_str);
        }

        public string GetStyle()
        {
            return styleStr;
        }

        private void SetSrcLocation(Point pt)
        {
            srcPt = pt;
        }

        public Point GetSrcLocation()
        {
            return srcPt;
        }

        public void SetDstnLocation(Point pt)
        {
            dstPt = pt;
        }

        public Point GetDstnLocation()
        {
            return dstPt;
        }

        public void SetSize(int height, int width)
        {
            size.Height = height;
            size.Width = width;
        }

        public int GetHeight()
        {
            return size.Height;
        }

        public int GetWidth()
        {
            return size.Width;
        }

        #endregion

        #region PRIVATE FUNCTIONS

        //Tries to convert "abc/abc.css" to "http://www.site.example/abc/abc.css"
        //etc, etc; an absolute or protocol-relative URL keeps its host
        private string AbsoluteURL(string url)
        {
            // Leaves empty strings and anything containing "://" unchanged. It relies on domainStr
            // having been set beforehand, because the domain is read from that field.
            if (!url.Equals("") && !url.Contains("://"))
            {
                if (url.StartsWith("//"))
                    return "http:" + url;
                if (!url.StartsWith("/"))
                    url = "/" + url;

                string domain = this.domainStr;
                url = "http://" + domain + url;
            }
            return url;
        }
        //Converst Relative to Absolute URLs assuming particular suburlstring
        private string R2AParticular(string outer_html, string sub_str)
        {
            // Walks the quoted values in the markup and makes absolute the first one that contains
            // sub_str. A quote at index 0, or a missing opening or closing quote, ends the scan.
            int traverser = 0;
            int stralength = outer_html.Length;

            if (0 < stralength)
            {
                while (traverser < stralength)
                {
                    short index = (short)outer_html.IndexOf("\"", traverser);
                    int secondquote = index + 1;
                    short lastindex = (short)outer_html.IndexOf("\"", secondquote);
                    if (index > 0 && lastindex > 0)
                    {
                        // The value between the quotes. For `<OBJECT data="m.swf">`, index is 13
                        // and lastindex is 19, so this takes 5 characters from 14: "m.swf".
                        String sub = outer_html.Substring(secondquote, (lastindex - index - 1));
                        if (sub.Contains(sub_str))
                        {
                            string url = AbsoluteURL(sub);
                            // Replace changes every occurrence of the value in the markup, and the
                            // loop then stops, so later values are not examined.
                            outer_html = outer_html.Replace(sub, url);
                            break;
                        }
                    }
                    else
                        break;
                    // Skips past the closing quote plus one more character before searching for
                    // the next opening quote.
                    traverser = lastindex + 2;
                }
            }
            return outer_html;
        }

        //Converts HTML-Elements with relative path to Absolute
        private void ConvertRel2AbsUrls(HtmlElement elmnt)
        {
            // DIV and TABLE markup is stored unchanged, IMG gets its src made absolute, and OBJECT
            // gets its first .swf value made absolute. Any other tag leaves outerHtmlStr as it
            // was.
            if(elmnt.TagName.Equals("DIV"))
            {
                string oHtml = elmnt.OuterHtml;
                if (oHtml != null)
                    outerHtmlStr = string.Copy(oHtml);
            }
            else if(elmnt.TagName.Equals("TABLE"))
            {
                string oHtml = elmnt.OuterHtml;
                if (oHtml != null)
                    outerHtmlStr = string.Copy(oHtml);
            }
            else if (elmnt.TagName.Equals("IMG"))
            {
                // This rewrites the src attribute on the live page element itself, and only then
                // reads back its outer HTML.
                string url = elmnt.GetAttribute("src");
                elmnt.SetAttribute("src", AbsoluteURL(url));

                string oHtml = elmnt.OuterHtml;
                if (oHtml != null)
                    outerHtmlStr = string.Copy(oHtml);
            }
            else if (elmnt.TagName.Equals("OBJECT"))
            {
                string oHtml = R2AParticular(elmnt.OuterHtml, ".swf");
                SetOuterHtml(oHtml);
            }
        }

        //Stores tag information and its region
        public void SetHtmlElement(HtmlElement elmnt)
        {
            #region Make sure No Exceptions
            // The element reference is kept for the session only; WriteData never saves it.
            html_elmnt = elmnt;

            if (elmnt.Id == null)
            {
                string new_id = "";
                if (new_id != null)
                    elementID = string.Copy(new_id);
            }
            else
            {
                string id = elmnt.Id;
                if (id != null)
                    elementID = string.Copy(id);
            }

            string tag = elmnt.TagName;
            if (tag != null)
                tagStr = string.Copy(tag);

            // The size comes from OffsetRectangle, the element's box relative to its offset
            // parent.
            this.size = elmnt.OffsetRectangle.Size;         //size of element

            // The domain must be stored before ConvertRel2AbsUrls runs, because AbsoluteURL builds
            // URLs from domainStr.
            string domain = elmnt.Document.Domain;
            if (domain != null)
                domainStr = string.Copy(domain);
            string url = elmnt.Document.Url.AbsoluteUri;
            if (url != null)
                docUrlStr = string.Copy(url);

            if (elmnt.Style == null)
            {
                string new_style = "";
                if (new_style != null)
                    styleStr = string.Copy(new_style);
            }
            else
            {
                string style = elmnt.Style;
                if (style != null)
                    styleStr = string.Copy(style);
            }

            // Runs after the id, tag, size, domain, URL and style have been stored, and fills
            // outerHtmlStr for the four tags it handles.
            ConvertRel2AbsUrls(elmnt);          //converts outerhtml etc to absolute

            Rectangle rect = elmnt.OffsetRectangle;
            Point pt = rect.Location;
            SetSrcLocation(pt);             //upperleft position of element in doc
            #endregion
        }

        public void CopyCpiInfo(CutPieceInfo cpinfo)
        {
            #region Make sure No Exceptions
            // Copies the element reference, id, tag, size, domain, URL, style, markup and source
            // point. It leaves alt text, destination point and timing unchanged, and both objects
            // then share one HtmlElement.
            html_elmnt = cpinfo.html_elmnt;

            string id = cpinfo.elementID;
            if (id != null)
                elementID = string.Copy(id);

            string tag = cpinfo.tagStr;
            if (tag != null)
                tagStr = string.Copy(tag);

            int width = cpinfo.size.Width;
            int height = cpinfo.size.Height;

            SetSize(height, width);         //size of element

            string domain = cpinfo.domainStr;
            if (domain != null)
                domainStr = string.Copy(domain);
            string url = cpinfo.docUrlStr;
            if (url != null)
                docUrlStr = string.Copy(url);

            string style = cpinfo.styleStr;
            if (style != null)
                styleStr = string.Copy(style);

            string oHtml = cpinfo.outerHtmlStr;
            if (oHtml != null)
                outerHtmlStr = string.Copy(oHtml);

            Point pt = cpinfo.srcPt;
            this.SetSrcLocation(pt);      //upperleft position of element int doc
            #endregion
        }

        public HtmlElement GetHtmlElement()
        {
            return html_elmnt;
        }

        /// <summary>
        /// Searches depth-first from base_elmnt for elmnt and builds a path of ",depth:nr:id:TAG"
        /// steps. It returns the path when it finds the element and null when the subtree doesn't
        /// contain it.
        /// </summary>
        private string MakeTagSequence(HtmlElement base_elmnt, HtmlElement elmnt, 
                                        short depth, short nr, string prev_tag_seq)
        {
            string id = base_elmnt.Id;
            // For example, with an empty prev_tag_seq, depth 0, nr 1, id "main" and tag DIV, this
            // gives ",0:1:main:DIV".
            string tag_seq = prev_tag_seq + "," + depth.ToString() + ":" + nr.ToString() + ":" + id + ":" + base_elmnt.TagName;
            string final_seq = null;
            if (base_elmnt.Equals(elmnt))
                return tag_seq;

            if (base_elmnt.CanHaveChildren)
            {
                IEnumerator ie = base_elmnt.Children.GetEnumerator();
                // Children are numbered from 1 in enumeration order and sit one level deeper than
                // their parent.
                short child_nr = 1;
                if (ie.MoveNext())
                {    
                    short child_depth = (short)(depth + 1);
                    do
                    {
                        final_seq = MakeTagSequence((HtmlElement)ie.Current, elmnt, child_depth, child_nr, tag_seq);
                        // The first child subtree that contains the target ends the search, so
                        // later siblings are not visited.
                        if (final_seq != null)
                            break;
                        child_nr += 1;
                    }while (ie.MoveNext());
                }
            }

            if (final_seq == null)
            {
                short index = (short)tag_seq.LastIndexOf(',');
                tag_seq.Remove(index);
            }
            return final_seq;
        }

        //write data to bw file
        public bool WriteData(BinaryWriter bw)
        {
            bool ret = false;

            // Random.Next excludes its upper bound, so the check value is between 7 and 19. It is
            // written between the id and the points, and ReadData reads it and ignores it.
            int check = rNrGen.Next(7, 20);

            try
            {
                if (bw.BaseStream.CanWrite)
                {
                    // The field order here must stay identical to ReadData, because the reader has
                    // no field markers to resync on.
                    bw.Write(domainStr);
                    bw.Write(outerHtmlStr);
                    bw.Write(docUrlStr);
                    bw.Write(altStr);
                    bw.Write(styleStr);
                    bw.Write(tagStr);
                    bw.Write(elementID);
                    bw.Write(check);
                    bw.Write(srcPt.X);
                    bw.Write(srcPt.Y);
                    bw.Write(dstPt.X);
                    bw.Write(dstPt.Y);
                    bw.Write(size.Height);
                    bw.Write(size.Width);
                    bw.Write(access_duration);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                System.Console.WriteLine("write operation failed");
            }
            return ret;
        }

        //read info from br file
        public bool ReadData(BinaryReader br)
        {
            bool ret = false;

            try
            {
                if (br.BaseStream.CanRead)
                {
                    domainStr = br.ReadString();
                    outerHtmlStr = br.ReadString();
                    docUrlStr = br.ReadString();
                    altStr = br.ReadString();
                    styleStr = br.ReadString();
                    tagStr = br.ReadString();
                    elementID = br.ReadString();
                    // Consumed only to stay aligned with the value that WriteData writes at this
                    // position.
                    int check = br.ReadInt32();
                    srcPt.X = br.ReadInt32();
                    srcPt.Y = br.ReadInt32();
                    dstPt.X = br.ReadInt32();
                    dstPt.Y = br.ReadInt32();
                    size.Height = br.ReadInt32();
                    size.Width = br.ReadInt32();
                    access_duration = br.ReadInt32();
                }
                ret = true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("read operation failed");
            }
            return ret;
        }

        /// <summary>
        /// Call with true first, which records the start time and clears the duration. A false call
        /// then stores the milliseconds since that start. For example, a start at 10:00:00.000 and
        /// a stop at 10:00:01.250 store 1250.
        /// </summary>
        public void StopWatch(bool start)
        {
            if (start == true)
            {
                start_time = DateTime.Now;
                access_duration = 0;
            }
            else
            {
                finish_time = DateTime.Now;
                TimeSpan elapsed_time = finish_time - start_time;
                // Convert.ToInt32 rounds the fractional milliseconds to the nearest integer and
                // throws OverflowException when the span is too large for Int32, as it is when
                // measured from the DateTime(0) set by the constructor.
                this.access_duration = System.Convert.ToInt32(elapsed_time.TotalMilliseconds);
            }
        }

        public int GetAccessDuration()
        {
            return access_duration;
        }
        
        /// <summary>
        /// Performs no cleanup in either branch; the live HtmlElement reference is not released
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
        }
        public void Dispose()
        {
            // Call the overload that can be overriden
            Dispose(true);

            //Prevent the finalizer from running
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
