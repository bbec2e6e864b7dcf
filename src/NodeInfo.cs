/*
 * Holds one node's settings and its collection's header metadata, and saves them to or loads them
 * from binary streams as two separate records: a header and a data block. Each record begins and
 * ends with a VERSIONS tag. The writers emit the same tag at both ends. Each public reader takes
 * the leading tag, picks a field layout by its value, and reports success only if the trailing tag
 * matches it. The data block for the newest layout embeds a count followed by that many
 * CutPieceInfo records. Every method continues from the stream's current position, so blocks must
 * be read in the order they were written.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using NotJustBrowsing;

/// <summary>
/// These values are written as Int32 tags at the start and end of every header and data record, so
/// changing a value makes stored files unreadable. The readers accept only ADMIN_VERSION, DDT_V and
/// NJB_V.
/// </summary>
public enum VERSIONS
{
    DDI_PLUGIN_VERSION = 104538,
    ADMIN_VERSION = 109298,
    EXP_VERSION = 114364,
    DDT_VERSION = 120349,
    COORDINATOR_V = 250607,
    WORKER_V = 268527,
    DDT_V = 288367,
    NJB_V = 327987
}

/// <summary>
/// Members after NO_VIEW are numbered implicitly from 1 and stored as Int32, so inserting or
/// reordering members changes how saved nodes are read back.
/// </summary>
public enum VIEWTYPE
{
    NO_VIEW = 0,        //to be used as default view
    LIST_VIEW,
    THUMB_VIEW,
    IMAGE_FLOW_VIEW,
    CUBE_VIEW,
    BAR_VIEW,
    FILE,
    WEB,
    T_TREE,
    R_TREE,
    N_TREE,
    SP_SWF_AUDIO,
    I_FLASH_AUDIO,
    SP_SWF_VIDEO,
    I_FLASH_VIDEO
}

public enum VIEWORIENTATION
{
    HORIZONTAL = 0,
    VERTICAL
}

/// <summary>
/// Numbering starts at 1, so default(VIEWCOLUMNS) is 0, which matches no member; the constructor
/// assigns ONE_COLUMN explicitly for that reason.
/// </summary>
public enum VIEWCOLUMNS
{
    ONE_COLUMN = 1,     
    TWO_COLUMNS,            
    THREE_COLUMNS,        
    FOUR_COLUMNS            
}

public enum VIEWCHARACTER
{        
    IMAGE_ONLY = 0,        //to be used as default character       
    TEXT_ONLY,        
    IMAGE_AND_TEXT
}

public enum COLLECTIONTYPE
{
    NON_PROTECTED = 0, //to be used as default nonp
    PROT_WITHOUT_KEY = 1,   //protectedfrom creation comes basic proteciton
    PROT_WITH_KEY = 2   //protectedfrom creation comes prot_key=true, itll kicck in
}

/// <summary>
/// Saved as an Int32 only in the newest data layout; older layouts leave the constructor's NJB
/// value.
/// </summary>
public enum BROWSER
{
    INTERNET_EXPLORER = 0,
    FIREFOX = 1,
    OPERA = 2,
    NJB = 3                 //to be used as default browser
}

public class NodeData : IDisposable
{
    #region Private variables

    bool is_home;
    string name;
    string url;
    string notes;
    bool has_child;
    bool has_sibling;
    short height;
    short width;
    VIEWTYPE view_type;
    VIEWORIENTATION view_orintn;
    VIEWCOLUMNS columns;
    VIEWCHARACTER character;
    /// <summary>
    /// Only the constructor assigns this field, so both writers always tag records with NJB_V. The
    /// readers compare against locals and never overwrite it.
    /// </summary>
    VERSIONS version;
    COLLECTIONTYPE collection_type;
    /// <summary>
    /// Holds CutPieceInfo objects; WriteTailoredData casts every entry to that type.
    /// </summary>
    ArrayList tailored;
    /// <summary>
    /// The stylesheet name and browser are persisted only in the NJB_V data block, not in the
    /// header.
    /// </summary>
    string h_css;
    BROWSER browser;
    string h_category;
    string h_keywords;
    string h_title;
    string h_author;
    string h_date;
    string h_description;
    bool h_default;
    bool h_protected;
    string h_key;
    /// <summary>
    /// Neither write method serializes the view lock or its key, so they revert to constructor
    /// values after a save and load.
    /// </summary>
    bool h_vw_locked;
    string h_vw_key;
    long h_count;
    string h_coverimage;
    #endregion

    #region Public Functions

    // Default Constructor
    public NodeData()
    {
        // Gives every string a non-null value, because BinaryWriter.Write(string) throws on null
        // and every string field here is written by one of the writers.
        is_home = false;
        name = url = notes = "";

        has_child = false;
        has_sibling = false;

        height = 600;
        width = 670;                  
        view_type = VIEWTYPE.NO_VIEW;   //to use default view_type
        view_orintn = VIEWORIENTATION.VERTICAL;
        columns = VIEWCOLUMNS.ONE_COLUMN;           
        character = VIEWCHARACTER.IMAGE_ONLY;       
        // NJB_V routes both ReadHeader and ReadData to their second layouts, which are the ones
        // that mirror WriteHeader and WriteData.
        version = VERSIONS.NJB_V;       
        collection_type = COLLECTIONTYPE.NON_PROTECTED; //to use default ntype
        tailored = new ArrayList();
        h_css = "njb_default.css";
        browser = BROWSER.NJB;                     
        h_category = "Browsing";
        h_keywords = "";
        h_title = "NotJustBrowsing";
        h_author = "Jordan Example";
        h_date = "";
        h_description = "";
        h_default = false;
        h_protected = false;
        h_key = "";
        h_vw_locked = false;
        h_vw_key = "yes";
        h_count = 0;
        h_coverimage = "";
    }

    public void SetHome(bool hm)    {       is_home = hm;   }
    public bool IsHome()            {       return is_home; }

    /// <summary>
    /// Shares h_protected with SetCollectionProtected and IsCollectionProtected, so either pair
    /// sees the other's changes.
    /// </summary>
    public void SetProtection(bool protection)  {   h_protected = protection;   }
    public bool IsProtected()                   {   return h_protected;         }

    /// <summary>
    /// string.Copy throws ArgumentNullException for null, so this setter and the other string
    /// setters reject null input.
    /// </summary>
    public void SetLocationName(string nameStr)
    {
        name = string.Copy(nameStr);
    }

    public string GetLocationName()
    {
        return name;
    }

    public void SetLocationUrl(string urlStr)
    {
        url = string.Copy(urlStr);
    }

    public string GetLocationUrl()
    {
        return url;
    }

    /// <summary>
    /// SetNotes and SetComments write the same notes field, so the later call wins and both getters
    /// return it.
    /// </summary>
    public void SetNotes(string note_str)
    {
        notes = string.Copy(note_str);
    }

    public string GetNotes()
    {
        return notes;
    }

    public void SetComments(string comment_str)
    {
        notes = string.Copy(comment_str);
    }

    public string GetComments()
    {
        return notes;
    }

    public bool HasChild()
    {
        return has_child;
    }

    public void SetChild(bool chd)
    {
        has_child = chd;
    }

    public bool HasSibling()
    {
        return has_sibling;
    }

    public void SetSibling(bool sbg)
    {
        has_sibling = sbg;
    }

    /// <summary>Viewing Height</summary>
    public void SetHeight(short ht)
    {
        height = ht;
    }

    public short GetHeight()
    {
        return height;
    }

    /// <summary>Viewing Width</summary>
    public void SetWidth(short wd)
    {
        width = wd;
    }

    public short GetWidth()
    {
        return width;
    }

    public VIEWTYPE GetViewType()
    {
        return view_type;
    }

    public void SetViewType(VIEWTYPE vw_typ)
    {
        view_type = vw_typ;
    }

    public VIEWORIENTATION GetViewOrientation()
    {
        return view_orintn;
    }

    public void SetViewOrientation(VIEWORIENTATION vw_orintn)
    {
        view_orintn = vw_orintn;
    }

    public VIEWCOLUMNS GetViewColumns()
    {
        return columns;
    }

    public void SetViewColumns(VIEWCOLUMNS clmns)
    {
        columns = clmns;
    }

    public VIEWCHARACTER GetViewCharacter()
    {
        return character;
    }

    public void SetViewCharacter(VIEWCHARACTER charaktr)
    {
        character = charaktr;
    }

    //When a node is removed from tree and saved elsewhere there is a difference
    // i.e., node is either normal, protected from deletion, or protected from creation
    public COLLECTIONTYPE GetCollectionType()
    {
        return collection_type;
    }

    public void SetCollectionType(COLLECTIONTYPE coln_typ)
    {
        collection_type = coln_typ;
    }

    /// <summary>For the tailored way urllocations are saved</summary>
    public ArrayList GetTailoredData()
    {
        return tailored;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to that list change what WriteData saves.
    /// </summary>
    public void SetTailoredData(ArrayList talrd)
    {
        tailored = talrd;
    }

    public string GetStyleSheetName()
    {
        return h_css;
    }

    public void SetStyleSheetName(string css_name)
    {
        h_css = string.Copy(css_name);
    }

    public BROWSER GetBrowser()
    {
        return browser;
    }

    public void SetBrowser(BROWSER brsr)
    {
        browser = brsr;
    }

    public string GetCategories()
    {
        return h_category;
    }

    public void SetCategories(string ctgy)
    {
        h_category = string.Copy(ctgy);    
    }

    public string GetKeywords()
    {
        return h_keywords;
    }

    public void SetKeywords(string kwrds)
    {
        h_keywords = string.Copy(kwrds);
    }

    public string GetTitle()
    {
        return h_title;
    }

    public void SetTitle(string ttl)
    {
        h_title = string.Copy(ttl);
    }

    public string GetAuthor()
    {
        return h_author;
    }

    public void SetAuthor(string auth)
    {
        h_author = string.Copy(auth);
    }

    public string GetDate()
    {
        return h_date;
    }

    /// <summary>
    /// Takes no argument and stamps the current local time, formatted by DateTime.ToString with the
    /// current culture, so the stored text differs between locales.
    /// </summary>
    public void SetDate()
    {
        h_date = string.Copy(DateTime.Now.ToString());
    }

    public string GetDescription()
    {
        return h_description;
    }

    public void SetDescription(string description)
    {
        h_description = string.Copy(description);
    }

    public bool IsDefault()
    {
        return h_default;
    }

    public void SetDefault(bool dft)
    {
        h_default = dft;
    }

    public bool IsCollectionProtected()
    {
        return h_protected;
    }

    public void SetCollectionProtected(bool protectd)
    {
        h_protected = protectd;
    }

    public string GetCollectionProtectionKey()
    {
        return h_key;
    }

    public void SetCollectionProtectionKey(string key_str)
    {
        h_key = string.Copy(key_str);
    }

    public bool IsCollectionViewLocked()
    {
        return h_vw_locked;
    }

    public void SetCollectionViewLock(bool vw_locked)
    {
        h_vw_locked = vw_locked;
    }

    public string GetCollectionViewKey()
    {
        return h_vw_key;
    }

    public void SetCollectionViewKey(string vw_key_str)
    {
        h_vw_key = string.Copy(vw_key_str);
    }

    public long GetCount()
    {
        return h_count;
    }

    public void SetCount(long count)
    {
        h_count = count;
    }

    public string GetCoverImageLocation()
    {
        return h_coverimage;
    }

    public void SetCoverImageLocation(string cover_image_str)
    {
        h_coverimage = string.Copy(cover_image_str);
    }

    ///<summary>
    ///header is preceeding chunk of data that is considered data and should be read first
    ///</summary>
    public bool WriteHeader(BinaryWriter bw)
    {
        // Writes the layout that ReadHeaderSECOND expects after ReadHeader has consumed the
        // leading tag. It returns false without writing anything if the stream is not writable.
        bool ret = false;
        try
        {
            if (bw.BaseStream.CanWrite)
            {        
                bw.Write((int)this.version);
                bw.Write((int)collection_type);
                bw.Write(h_category);
                bw.Write(h_keywords);
                bw.Write(h_title);
                bw.Write(h_author);
                bw.Write(h_date);
                bw.Write(h_description);
                bw.Write(h_default);
                bw.Write(h_protected);
                bw.Write(h_key);
                bw.Write(h_count);
                bw.Write(has_child);
                bw.Write(has_sibling);
                bw.Write(h_coverimage);
                // The trailing tag lets the reader confirm that it consumed exactly this many
                // fields.
                bw.Write((int)version);
                ret = true;
            }
        }
        catch (Exception e)
        {
            // A failure part-way leaves the bytes already written in the stream, and the method
            // returns false.
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("write operation failed");
        }
        return ret;
    }

    ///<summary>
    ///more of a "read legacy" because it uses old way of reading files named previously as readheader
    ///</summary>
    private bool ReadHeaderFIRST(BinaryReader br, VERSIONS version_1)
    {
        // Reads the ADMIN_VERSION header, which has no cover-image string. It expects the leading
        // tag to have been consumed already, and it receives that tag as version_1.
        bool ret = false;
        VERSIONS checker = new VERSIONS();
        try
        {
            if (br.BaseStream.CanRead)
            {
                collection_type = (COLLECTIONTYPE)br.ReadInt32();
                h_category = br.ReadString();
                h_keywords = br.ReadString();
                h_title = br.ReadString();
                h_author = br.ReadString();
                h_date = br.ReadString();
                h_description = br.ReadString();
                h_default = br.ReadBoolean();
                h_protected = br.ReadBoolean();
                h_key = br.ReadString();
                h_count = br.ReadInt64();
                has_child = br.ReadBoolean();
                has_sibling = br.ReadBoolean();
                // If the field count is off, this reads unrelated bytes, the comparison below
                // fails, and the method returns false. Fields already assigned keep their new
                // values.
                checker = (VERSIONS)br.ReadInt32();
            }
            // When the stream can't read, checker keeps its default of 0. No VERSIONS member has
            // value 0, so the method returns false.
            if (checker == version_1)
                ret = true;
            else
                ret = false;
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
            System.Console.WriteLine("read operation failed");
        }
        return ret;
    }

    private bool ReadHeaderSECOND(BinaryReader br, VERSIONS version_1)
    {
        bool ret = false;
        VERSIONS checker = new VERSIONS();
        try
        {
            if (br.BaseStream.CanRead)
            {
                collection_type = (COLLECTIONTYPE)br.ReadInt32();
                h_category = br.ReadString();
                h_keywords = br.ReadString();
                h_title = br.ReadString();
                h_author = br.ReadString();
                h_date = br.ReadString();
                h_description = br.ReadString();
                h_default = br.ReadBoolean();
                h_protected = br.ReadBoolean();
                h_key = br.ReadString();
                h_count = br.ReadInt64();
                has_child = br.ReadBoolean();
                has_sibling = br.ReadBoolean();
                // The cover-image string is the only field this layout adds over ReadHeaderFIRST,
                // and it sits just before the trailing tag.
                h_coverimage = br.ReadString();
                checker = (VERSIONS)br.ReadInt32();
            }
            if (checker == version_1)
                ret = true;
            else
                ret = false;
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
            System.Console.WriteLine("read operation failed");
        }
        return ret;
    }

    /// <summary>
    /// Reads the leading tag and dispatches on it. For example, a header written by WriteHeader
    /// starts with NJB_V, so the second layout reads it, including the cover image.
    /// </summary>
    public bool ReadHeader(BinaryReader br)
    {
        VERSIONS checker = new VERSIONS();
        bool ret = false;
        try
        {
            if (br.BaseStream.CanRead)
            {
                checker = (VERSIONS)br.ReadInt32();
                switch (checker)
                {
                    case VERSIONS.ADMIN_VERSION:
                        ret = ReadHeaderFIRST(br, checker);
                        break;
                    case VERSIONS.DDT_V:
                    case VERSIONS.NJB_V:
                        ret = ReadHeaderSECOND(br, checker);
                        break;
                    // On an unknown tag, only that one Int32 has been consumed, so the stream sits
                    // inside the record.
                    default:
                        ret = false;
                        break;
                }
            }
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
            System.Console.WriteLine("read operation failed");
        }
        return ret;
    }

    /// <summary>
    /// Reads the older data layout, which lacks the tailored pieces, stylesheet and browser. Those
    /// fields keep their current values.
    /// </summary>
    private bool ReadDataFIRST(BinaryReader br, VERSIONS version_1)
    {
        bool ret = false;
        // This local hides the version field, so the trailing tag is compared here and the field
        // stays unchanged.
        VERSIONS version = new VERSIONS(); ;
        try
        {
            if (br.BaseStream.CanRead)
            {
                //data...
                is_home = br.ReadBoolean();
                name = br.ReadString();
                url = br.ReadString();
                notes = br.ReadString();
                has_child = br.ReadBoolean();
                has_sibling = br.ReadBoolean();
                height = br.ReadInt16();
                width = br.ReadInt16();
                view_type = (VIEWTYPE)br.ReadInt32();
                view_orintn = (VIEWORIENTATION)br.ReadInt32();
                columns = (VIEWCOLUMNS)br.ReadInt32();
                character = (VIEWCHARACTER)br.ReadInt32();
                collection_type = (COLLECTIONTYPE)br.ReadInt32();
                h_date = br.ReadString();
                version = (VERSIONS)br.ReadInt32();
            }
            if (version == version_1)
                ret = true;
            else
                ret = false;

        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("read data operation failed");
        }
        return ret;
    }

    /// <summary>
    /// Reads count CutPieceInfo records and appends them to the current list without clearing it,
    /// so reading into a used object keeps its old pieces. A count of zero or less reads nothing.
    /// </summary>
    private bool ReadTailoredData(BinaryReader br, int count)
    {
        try
        {
            if (br.BaseStream.CanRead)
            {
                int length = 0;

                while (length < count)
                {
                    CutPieceInfo cpinfo = new CutPieceInfo();
                    // Each piece consumes its own fixed sequence of fields; a short read throws
                    // inside ReadData and is handled there.
                    cpinfo.ReadData(br);
                    this.tailored.Add(cpinfo);

                    length += 1;
                }
            }

        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("file read operation failed");
        }

        return false;
    }

    private bool ReadDataSECOND(BinaryReader br, VERSIONS version)
    {
        bool ret = false;
        VERSIONS checker = new VERSIONS(); 
        try
        {
            if (br.BaseStream.CanRead)
            {
                is_home = br.ReadBoolean();
                name = br.ReadString();
                url = br.ReadString();
                notes = br.ReadString();
                has_child = br.ReadBoolean();
                has_sibling = br.ReadBoolean();
                height = br.ReadInt16();
                width = br.ReadInt16();
                view_type = (VIEWTYPE)br.ReadInt32();
                view_orintn = (VIEWORIENTATION)br.ReadInt32();
                columns = (VIEWCOLUMNS)br.ReadInt32();
                character = (VIEWCHARACTER)br.ReadInt32();
                collection_type = (COLLECTIONTYPE)br.ReadInt32();
                // This count, written by WriteData as tailored.Count, tells ReadTailoredData how
                // many piece records follow before the stylesheet name.
                int length = br.ReadInt32();
                ReadTailoredData(br, length);
                h_css = br.ReadString();
                browser = (BROWSER)br.ReadInt32();
                h_date = br.ReadString();
                // The trailing tag must equal NJB_V for the read to count as successful.
                checker = (VERSIONS)br.ReadInt32();
            }
            if (checker == version)
                ret = true;
            else
                ret = false;
        }

        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("read data operation failed");
        }
        return ret;
    }

    /// <summary>
    /// Dispatches on the leading tag. DDT_V data uses the first layout even though a DDT_V header
    /// uses the second, so the header and data tags choose their layouts independently.
    /// </summary>
    public bool ReadData(BinaryReader br)
    {
        VERSIONS checker = new VERSIONS();
        bool ret = false;
        try
        {
            if (br.BaseStream.CanRead)
            {
                checker = (VERSIONS)br.ReadInt32();
                switch (checker)
                {
                    case VERSIONS.ADMIN_VERSION:
                    case VERSIONS.DDT_V:
                        ret = ReadDataFIRST(br, checker);
                        break;
                    case VERSIONS.NJB_V:
                        ret = ReadDataSECOND(br, VERSIONS.NJB_V);
                        break;
                    default:
                        ret = false;
                        break;
                }
            }
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
            System.Console.WriteLine("read operation failed");
        }

        return ret;
    }

    /// <summary>
    /// Writes each piece in list order. It stops and returns false at the first piece whose
    /// WriteData fails, leaving the earlier pieces' bytes in the stream.
    /// </summary>
    private bool WriteTailoredData(BinaryWriter bw)
    {
        bool bret = false;
        try
        {
            if (bw.BaseStream.CanWrite)
            {
                IEnumerator ie = this.tailored.GetEnumerator();
                while (ie.MoveNext())
                {
                    {
                        // An entry of any other type throws InvalidCastException, which the catch
                        // below turns into a false result.
                        CutPieceInfo cpinfo = (CutPieceInfo)ie.Current;
                        if (!cpinfo.WriteData(bw))
                            return false;
                    }
                }
                bret = true;
            }
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("file write operation failed");
        }
        return bret;
    }

    /// <summary>
    /// Writes the NJB_V data layout: a leading tag, the node fields, the piece count and records,
    /// the stylesheet, the browser, the date and a trailing tag. This order must stay identical to
    /// ReadDataSECOND.
    /// </summary>
    public bool WriteData(BinaryWriter bw)
    {
        bool ret = false;

        try
        {
            if (bw.BaseStream.CanWrite)
            {
                //Second File Version
                bw.Write((int)this.version);
                bw.Write(this.is_home);
                bw.Write(name);
                bw.Write(url);
                bw.Write(notes);
                bw.Write(has_child);
                bw.Write(has_sibling);
                bw.Write(height);
                bw.Write(width);
                bw.Write((int)view_type);
                bw.Write((int)view_orintn);
                bw.Write((int)columns);
                bw.Write((int)character);
                bw.Write((int)collection_type);
                // This count must match the number of records WriteTailoredData emits. Each entry
                // is cast to CutPieceInfo, and a piece that can't be written fails the whole write.
                bw.Write(tailored.Count);
                // Returns immediately so that a partly written piece list is never followed by the
                // trailing fields.
                if (!WriteTailoredData(bw))
                    return false;
                bw.Write(h_css);
                bw.Write((int)browser);
                bw.Write(h_date);
                // Matches the leading tag so ReadDataSECOND can confirm that the whole record was
                // consumed.
                bw.Write((int)version);

                ret = true;
            }
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            System.Console.WriteLine("write data operation failed");
        }

        return ret;
    }

    /// <summary>
    /// Performs no cleanup in either branch; Dispose() only calls it and suppresses finalization.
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
        System.GC.SuppressFinalize(this);
    }

    #endregion
}
