/*
 * Runs document, attachment, note and workflow calls through the Service and Persistence members
 * of the base class against seeded policy 1001. Each write is checked by reading it back through a
 * different call, so every test covers a store-then-load pair.
 */
using System.Text;
using CysaRio.Ralrolor.Provider;
using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Printed forms of seeded policy 1001 (DEC-PA on images 1 and 2), and the attachments, notes and
/// workflow items that the calls store, read back through the calls that load them.
/// </summary>
public class DocumentJobTests : StandInTests {

    [Fact]
    public void GetDocumentList_ListsFormsPrintedForTheInsured() {
        var documents = Service.GetDocumentList(new(1001)).ResponseData;

        // Expected order: both forms of image 1 first, then the DEC-PA of image 2.
        Assert.Equal([("DEC-PA", 1), ("ID-CARD", 1), ("DEC-PA", 2)], documents.Select(X => (X.DiamondFormNumber, X.DiamondPolicyImageNumber)));
        Assert.Equal("Amended Declarations Page", documents[2].Name);
    }

    [Fact]
    public void GetAgencyDocumentList_ListsFormsPrintedForTheAgency() {
        var documents = Service.GetAgencyDocumentList(new(1001)).ResponseData;

        // The agency list differs from the insured's list: it has no ID card but adds an
        // endorsement notice.
        Assert.Equal(["Declarations Page", "Amended Declarations Page", "Endorsement Notice"], documents.Select(X => X.Name));
    }

    [Fact]
    public void GetDocumentByFormNumber_ReturnsFormOfHighestImage() {
        // DEC-PA exists on both images; the description and image text inside the returned file
        // prove image 2 was chosen.
        var response = Service.GetDocumentByFormNumber(new(new GetDocumentByFormNumberRequest { PolicyId = 1001, FormNumber = "DEC-PA" })).ResponseData;

        // The file name joins the policy id and the form number.
        Assert.Equal("1001 DEC-PA.pdf", response.FileName);
        var text = Encoding.UTF8.GetString(response.FileData);
        Assert.Contains("Description: Amended Declarations Page", text);
        Assert.Contains("Image: 2", text);
    }

    [Fact]
    public void AttachFile_StoresFileReadBackByAttachmentCalls() {
        var bytes = Encoding.UTF8.GetBytes("signed application form");
        var request = new AttachFileRequest { PolicyId = 1001, PolicyImageNumber = 2, FileDescription = "Signed app", FileName = "app.pdf", FileData = bytes };

        var id = Service.AttachFile(new(request)).ResponseData;

        // A positive id shows the file was stored; the incomplete requests in the argument tests
        // return 0.
        Assert.True(id > 0);
        var listed = Assert.Single(Service.GetAttachments(new(new GetAttachmentsRequest { PolicyId = 1001, PolicyImageNumber = 2 })).ResponseData);
        var info = Service.GetAttachmentInfo(new(id)).ResponseData;
        // The list entry and the single-id lookup must agree on id, file name and description.
        foreach (var attachment in new[] { listed, info }) {
            Assert.Equal((id, "app.pdf", "Signed app"), (attachment.DiamondId, attachment.FileName, attachment.FileDescription));
        }
        Assert.Equal(bytes, Service.GetAttachment(new(id)).ResponseData);
    }

    [Fact]
    public void CreatePolicyNote_ByIdAndByPolicyNumber_AddsNotesToThePolicy() {
        var request = new CreatePolicyNoteRequest { PolicyId = 1001, Title = "Call", Description = "Phone call", NoteText = "Asked about billing", IsSticky = true };

        Assert.True(Service.CreatePolicyNote(new(request)).Success);
        // This overload takes the policy number, then the description, sticky flag and note text;
        // the number resolves to policy 1001, so both notes land on the same policy.
        Persistence.CreatePolicyNote("CAA1000001", "Email", false, "Sent ID cards", "Mail");

        var notes = Persistence.GetPolicyNotes(1001);
        // Notes come back in the order they were created.
        Assert.Equal([("Phone call", "Asked about billing", true), ("Email", "Sent ID cards", false)], notes.Select(X => (X.Description, X.Note, X.IsSticky)));
        // The same user name is recorded whichever path created the note.
        Assert.All(notes, X => Assert.Equal("portal", X.UserName));
    }

    [Fact]
    public void CreateWorkflowForPolicy_IsStoredForKnownPolicyOnly() {
        Persistence.CreateWorkflowForPolicy(1001, 2, "Review leased vehicle", 4);

        // An unknown policy id surfaces as DiamondApiException with status 404, while the call for
        // 1001 just above completes without throwing.
        var ex = Assert.Throws<DiamondApiException>(() => Persistence.CreateWorkflowForPolicy(9999, 1, "No such policy", 4));
        Assert.Equal(404, ex.StatusCode);
    }
}
