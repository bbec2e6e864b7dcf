/*
 * Checks NodeData's binary format: a node with one cut piece, written by WriteHeader and
 * WriteData, reads back field for field; a stream written by hand in the ADMIN_VERSION layout
 * reads with that version's own field order; and an unknown version, or data that no longer lines
 * up with its version, makes the read methods return false.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace NotJustBrowsing.Tests
{
  public class NodeDataTests
  {
    [Fact]
    public void NodeWithPiecesReadsBackEqual()
    {
      NodeData nd = new NodeData();
      nd.SetLocationName("Home");
      nd.SetLocationUrl("http://site.example/");
      nd.SetHeight(300);
      nd.SetViewType(VIEWTYPE.T_TREE);
      nd.SetBrowser(BROWSER.FIREFOX);
      nd.SetTitle("Title");
      nd.SetCoverImageLocation("cover.png");
      // A single CutPieceInfo in the tailored data checks that pieces make the round trip together
      // with their point and size.
      CutPieceInfo cpi = new CutPieceInfo();
      cpi.SetDocUrl("http://site.example/p.html");
      cpi.SetElementID("news");
      cpi.SetType("DIV");
      cpi.SetDstnLocation(new Point(3, 4));
      // Height is given first and width second, as the reads of 10 and 20 at the end show.
      cpi.SetSize(10, 20);
      nd.GetTailoredData().Add(cpi);
      // Header and data go to one stream in that order and are read back in the same order from
      // position 0.
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      Assert.True(nd.WriteHeader(bw));
      Assert.True(nd.WriteData(bw));

      ms.Position = 0;
      BinaryReader br = new BinaryReader(ms);
      NodeData back = new NodeData();
      Assert.True(back.ReadHeader(br));
      Assert.True(back.ReadData(br));
      Assert.Equal("Home", back.GetLocationName());
      Assert.Equal("http://site.example/", back.GetLocationUrl());
      Assert.Equal(300, back.GetHeight());
      Assert.Equal(VIEWTYPE.T_TREE, back.GetViewType());
      Assert.Equal(BROWSER.FIREFOX, back.GetBrowser());
      Assert.Equal("Title", back.GetTitle());
      Assert.Equal("cover.png", back.GetCoverImageLocation());
      CutPieceInfo piece = (CutPieceInfo)Assert.Single(back.GetTailoredData());
      Assert.Equal("http://site.example/p.html", piece.GetDocUrl());
      Assert.Equal("news", piece.GetElementID());
      // The test expects this GetType to give back the stored type string "DIV".
      Assert.Equal("DIV", piece.GetType());
      Assert.Equal(new Point(3, 4), piece.GetDstnLocation());
      Assert.Equal(10, piece.GetHeight());
      Assert.Equal(20, piece.GetWidth());
    }

    [Fact]
    public void AdminVersionFileReadsWithItsOwnLayout()
    {
      // The stream follows the ADMIN_VERSION layout: version and collection type, six header
      // strings of which the third is read as the title, then flags, a string and a long read as
      // the count, more flags and versions, and then the data part.
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      bw.Write((int)VERSIONS.ADMIN_VERSION);
      bw.Write((int)COLLECTIONTYPE.PROT_WITH_KEY);
      foreach (string s in new string[] { "category", "keywords", "Admin title", "author", "date", "description" })
        bw.Write(s);
      bw.Write(true);
      bw.Write(true);
      bw.Write("key");
      bw.Write(7L);
      bw.Write(true);
      bw.Write(false);
      bw.Write((int)VERSIONS.ADMIN_VERSION);
      bw.Write((int)VERSIONS.ADMIN_VERSION);
      bw.Write(false);
      // The data part: name, address, notes, two flags, two shorts of which the second is read as
      // the width, the four view settings, the collection type, a date and the version once more.
      bw.Write("Admin node");
      bw.Write("http://site.example/admin");
      bw.Write("notes");
      bw.Write(false);
      bw.Write(true);
      bw.Write((short)200);
      bw.Write((short)400);
      bw.Write((int)VIEWTYPE.LIST_VIEW);
      bw.Write((int)VIEWORIENTATION.HORIZONTAL);
      bw.Write((int)VIEWCOLUMNS.TWO_COLUMNS);
      bw.Write((int)VIEWCHARACTER.TEXT_ONLY);
      bw.Write((int)COLLECTIONTYPE.PROT_WITH_KEY);
      bw.Write("data date");
      bw.Write((int)VERSIONS.ADMIN_VERSION);

      ms.Position = 0;
      BinaryReader br = new BinaryReader(ms);
      NodeData nd = new NodeData();
      Assert.True(nd.ReadHeader(br));
      Assert.True(nd.ReadData(br));
      Assert.Equal("Admin title", nd.GetTitle());
      // Only some fields are checked; each comes from its own place in the hand-built stream.
      Assert.Equal(7L, nd.GetCount());
      Assert.Equal("http://site.example/admin", nd.GetLocationUrl());
      Assert.Equal(400, nd.GetWidth());
      Assert.Equal(VIEWCOLUMNS.TWO_COLUMNS, nd.GetViewColumns());
      Assert.Equal("data date", nd.GetDate());
      // Fields the admin layout does not carry are expected to keep their defaults: an empty cover
      // image location and BROWSER.NJB.
      Assert.Equal("", nd.GetCoverImageLocation());
      Assert.Equal(BROWSER.NJB, nd.GetBrowser());
    }

    [Fact]
    public void UnknownOrMisalignedVersionGivesFalse()
    {
      // Eight arbitrary bytes whose leading int names no known version; ReadHeader is expected to
      // answer false.
      MemoryStream unknown = new MemoryStream(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0 });
      Assert.False(new NodeData().ReadHeader(new BinaryReader(unknown)));

      // NJB_V data under the DDT_V version is read with the older layout and ends out of step.
      MemoryStream ms = new MemoryStream();
      // A default node's data written in the current layout; its first four bytes, the version,
      // are then overwritten in place with DDT_V.
      new NodeData().WriteData(new BinaryWriter(ms));
      // The stream is rewound twice: once to overwrite the version, once to read from the start.
      ms.Position = 0;
      new BinaryWriter(ms).Write((int)VERSIONS.DDT_V);
      ms.Position = 0;
      Assert.False(new NodeData().ReadData(new BinaryReader(ms)));
    }
  }
}
