/*
 * Renders the membership components in a bUnit context inherited from TestHost and checks both
 * their markup and the callbacks they raise: the member table with its card view, the invite
 * panel, the invitation card, the role–permission matrix and the tenant switcher. Each test passes
 * parameters through Render, finds elements with CSS selectors, then clicks, changes or submits
 * them and collects the callback arguments in locals or lists for a final assertion. The static
 * Members list is shared by two tests, so no test may change its rows. Several tests re-render the
 * same component with one changed parameter to reach a second state without building a new one.
 */
using MelnoLia.Controls.Components;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Tests;

public class MembershipTests : TestHost
{
    /// <summary>
    /// Each row covers a different case: a two-word name, a blank DisplayName that makes the email
    /// show as the name, and a one-word name. LastLoginAt is set relative to now so the
    /// relative-time text stays stable, and the second row has none.
    /// </summary>
    private static readonly List<MembershipRowVm> Members =
    [
        new() { DisplayName = "Ann Lee", Email = "ann@example.com", Role = "Owner", Status = SsMembershipStatus.Active, LastLoginAt = DateTime.UtcNow.AddHours(-3) },
        new() { DisplayName = "", Email = "bob.stone@example.com", Role = "Member", Status = SsMembershipStatus.Invited },
        new() { DisplayName = "Cid", Email = "cid@example.com", Role = "Admin", Status = SsMembershipStatus.Suspended, LastLoginAt = DateTime.UtcNow.AddMinutes(-5) },
    ];

    /// <summary>
    /// Joins the names shown in the card layout with '|' in render order, so one string comparison
    /// checks a whole sort order.
    /// </summary>
    private static string CardNames(IRenderedComponent<SsAppMembershipTable> cut)
        => string.Join("|", cut.FindAll(".ss-mt__card .ss-mt__user-name").Select(e => e.TextContent));

    [Fact]
    public async Task Membership_table_shows_members_and_raises_row_callbacks()
    {
        // The two handlers below fill these, and the null-forgiving reads at the end depend on
        // both clicks having reached them.
        MembershipRowVm? changed = null, removed = null;
        var cut = Render<SsAppMembershipTable>(p => p.Add(x => x.Items, Members)
            .Add(x => x.OnChangeRole, (MembershipRowVm m) => changed = m).Add(x => x.OnRemove, (MembershipRowVm m) => removed = m));

        // Initials as expected: 'Ann Lee' takes the first letter of each word, the blank name
        // falls back to the email 'bob.stone' and gives 'BS', and the single word 'Cid' gives its
        // first two letters in upper case.
        Assert.Equal(["AL", "BS", "CI"], cut.FindAll("tr.rz-data-row .ss-mt__avatar--initials").Select(e => e.TextContent));
        // Three hours ago shows as '3h ago', five minutes as '5m ago', and a missing LastLoginAt
        // as 'Never'.
        Assert.Equal(["3h ago", "Never", "5m ago"], cut.FindAll("tr.rz-data-row .ss-mt__muted").Select(e => e.TextContent));
        // Each pill adds a modifier class that is the lower-cased status name next to the base
        // class.
        Assert.Equal(["ss-mt__status-pill ss-mt__status-pill--active", "ss-mt__status-pill ss-mt__status-pill--invited", "ss-mt__status-pill ss-mt__status-pill--suspended"],
            cut.FindAll("tr.rz-data-row .ss-mt__status-pill").Select(e => e.ClassName));
        Assert.Equal("bob.stone@example.com", cut.FindAll("tr.rz-data-row .ss-mt__user-name")[1].TextContent);

        // Index 2 is the third table row, Cid, so changed should receive that row.
        await cut.FindAll("tr.rz-data-row button[title='Change role']")[2].ClickAsync();
        // The card layout is rendered alongside the table, and its buttons must raise the same
        // callbacks; index 0 here is Ann.
        await cut.FindAll(".ss-mt__card button[title='Remove member']")[0].ClickAsync();
        Assert.Equal(("cid@example.com", "ann@example.com"), (changed!.Email, removed!.Email));
    }

    [Fact]
    public async Task Membership_cards_reorder_by_the_chosen_sort()
    {
        // The first order matches both the input order and ascending name, and toggling the
        // direction reverses it.
        var cut = Render<SsAppMembershipTable>(p => p.Add(x => x.Items, Members));
        Assert.Equal("Ann Lee|bob.stone@example.com|Cid", CardNames(cut));

        await cut.Find(".ss-adaptive-list__sort-dir").ClickAsync();
        Assert.Equal("Cid|bob.stone@example.com|Ann Lee", CardNames(cut));

        // The direction stays descending when the sort field changes, so roles come out Owner,
        // Member, Admin, which is descending alphabetical.
        await cut.Find(".ss-adaptive-list__sort-select").ChangeAsync("role");
        Assert.Equal("Ann Lee|bob.stone@example.com|Cid", CardNames(cut));

        // Back to ascending, then by last login: bob has no login and sorts first, then Ann at
        // three hours ago, then Cid at five minutes ago.
        await cut.Find(".ss-adaptive-list__sort-dir").ClickAsync();
        await cut.Find(".ss-adaptive-list__sort-select").ChangeAsync("lastLogin");
        Assert.Equal("bob.stone@example.com|Ann Lee|Cid", CardNames(cut));
    }

    [Fact]
    public async Task Invite_panel_refuses_a_bad_email_keeps_the_form_on_failure_and_resets_on_success()
    {
        // The handler reads accept on each submit, so setting it later changes the result of the
        // next submit only.
        var requests = new List<InviteRequestVm>();
        var accept = false;
        var cut = Render<SsAppMembershipInvitePanel>(p => p
            .Add(x => x.AvailablePermissions, new[] { new PermissionDefinitionVm { Key = "p.read", Label = "Read" } })
            .Add(x => x.OnInviteAsync, r => { requests.Add(r); return Task.FromResult(accept); }));

        // A value that is not an email must stop the submit before the handler runs and must show
        // a message.
        cut.Find("#ss-mip-email").Change("not-an-email");
        await cut.Find("form").SubmitAsync();
        Assert.Empty(requests);
        Assert.Contains("Enter a valid email", cut.Markup);

        // The padded email, one checked permission and a whitespace-only note check how the
        // request is normalised.
        cut.Find("#ss-mip-email").Change(" new@example.com ");
        cut.Find(".ss-mip__perm input").Change(true);
        cut.Find("#ss-mip-note").Change("  ");
        await cut.Find("form").SubmitAsync();
        // The request should carry the trimmed email, the default role 'Member' because no role
        // was picked, the checked permission's key, and null for the blank note.
        Assert.Equal(("new@example.com", "Member", "p.read", (string?)null), (requests[0].Email, requests[0].Role, requests[0].Permissions.Single(), requests[0].Note));
        // The handler returned false, so the form keeps the raw input with its spaces and shows no
        // success alert.
        Assert.Equal(" new@example.com ", cut.Find("#ss-mip-email").GetAttribute("value"));
        Assert.Empty(cut.FindAll(".ss-mip__alert--success"));

        // The same form is submitted again. This time the success alert names the trimmed address
        // and the email field is cleared.
        accept = true;
        await cut.Find("form").SubmitAsync();
        Assert.Contains("Invitation sent to new@example.com", cut.Find(".ss-mip__alert--success").TextContent);
        Assert.Equal("", cut.Find("#ss-mip-email").GetAttribute("value"));
    }

    [Fact]
    public async Task Invite_panel_without_an_async_handler_reads_the_hosts_error()
    {
        InviteRequestVm? sent = null;
        // With only the synchronous OnInvite set, the panel has no result to wait for and shows
        // the host's ErrorMessage parameter after the submit.
        var cut = Render<SsAppMembershipInvitePanel>(p => p.Add(x => x.ErrorMessage, "Already a member")
            .Add(x => x.OnInvite, (InviteRequestVm r) => sent = r));
        cut.Find("#ss-mip-email").Change("a@example.com");
        await cut.Find("form").SubmitAsync();
        Assert.Equal("a@example.com", sent!.Email);
        Assert.Contains("Already a member", cut.Find(".ss-mip__alert--error").TextContent);
    }

    [Fact]
    public async Task Invitation_card_shows_details_or_not_found_and_raises_accept_and_decline()
    {
        var calls = new List<string>();
        // The details fill the card, and Role is 'Editor' so the role pill gets a matching
        // modifier class.
        var cut = Render<SsAcceptInvitationCard>(p => p
            .Add(x => x.Invitation, new InvitationDetailVm { AppName = "Atlas", Role = "Editor", InviteeEmail = "you@example.com", InviterName = "Ann", Note = "Hi" })
            .Add(x => x.OnAccept, () => calls.Add("accept")).Add(x => x.OnDecline, () => calls.Add("decline")));

        Assert.Contains("Atlas", cut.Markup);
        Assert.Equal("Editor", cut.Find(".ss-aic__role-pill--editor").TextContent);
        // Decline comes first in markup order: index 1 raises accept and index 0 raises decline,
        // as the expected list shows.
        await cut.FindAll("button")[1].ClickAsync();
        await cut.FindAll("button")[0].ClickAsync();
        Assert.Equal(["accept", "decline"], calls);

        // IsBusy must disable every button on the card.
        cut.Render(p => p.Add(x => x.IsBusy, true));
        Assert.All(cut.FindAll("button"), b => Assert.True(b.HasAttribute("disabled")));

        // A null Invitation switches the card to its not-found state.
        cut.Render(p => p.Add(x => x.Invitation, null));
        Assert.Contains("Invitation not found", cut.Markup);
    }

    [Fact]
    public async Task Role_matrix_reports_changes_and_honours_read_only_and_empty()
    {
        MatrixChangeVm? change = null;
        // Permission 'a' has a Group and 'b' has none, so the matrix renders with both grouped and
        // ungrouped rows.
        var permissions = new[] { new PermissionDefinitionVm { Key = "a", Label = "A", Group = "G" }, new PermissionDefinitionVm { Key = "b", Label = "B" } };
        // Keys are (role, permission) pairs; a pair missing from the dictionary renders as not
        // granted.
        var cut = Render<SsRolePermissionMatrix>(p => p.Add(x => x.Roles, new[] { "Admin", "Member" }).Add(x => x.Permissions, permissions)
            .Add(x => x.Matrix, new Dictionary<(string Role, string Permission), bool> { [("Member", "a")] = true })
            .Add(x => x.OnChange, (MatrixChangeVm c) => change = c));

        // Checkboxes run role by role: Admin-a, Admin-b, Member-a, Member-b, so only index 2,
        // Member-a, is checked.
        Assert.Equal([false, false, true, false], cut.FindAll(".ss-rpm__table input").Select(i => i.HasAttribute("checked")));
        // Index 1 is Admin-b. Checking it should report a grant for that pair.
        await cut.FindAll(".ss-rpm__table input")[1].ChangeAsync(true);
        Assert.Equal(new MatrixChangeVm { Role = "Admin", PermissionKey = "b", Granted = true }, change);
        // The mobile layout uses the same role-major order, so its index 2 is Member-a, and
        // unchecking it reports a revoke.
        await cut.FindAll(".ss-rpm__mobile input")[2].ChangeAsync(false);
        Assert.Equal(new MatrixChangeVm { Role = "Member", PermissionKey = "a", Granted = false }, change);

        // Read-only must disable the inputs of both the table and the mobile layouts.
        cut.Render(p => p.Add(x => x.IsReadOnly, true));
        Assert.All(cut.FindAll("input"), i => Assert.True(i.HasAttribute("disabled")));

        // An empty permission list replaces the grid with a message.
        cut.Render(p => p.Add(x => x.Permissions, Array.Empty<PermissionDefinitionVm>()));
        Assert.Contains("No permissions defined.", cut.Markup);
    }

    [Fact]
    public async Task Tenant_switcher_shows_the_active_workspace_and_switches_to_another()
    {
        // Only ledger has IsActive set, and no ActiveAppId is passed, so the trigger should show
        // Ledger.
        var atlas = new AppMembershipVm { AppId = Guid.NewGuid(), AppName = "Atlas", Role = "Owner" };
        var ledger = new AppMembershipVm { AppId = Guid.NewGuid(), AppName = "Ledger", Role = "Member", IsActive = true };
        var switched = new List<Guid>();
        var cut = Render<SsTenantSwitcher>(p => p.Add(x => x.Memberships, new[] { atlas, ledger }).Add(x => x.OnSwitch, (Guid id) => switched.Add(id)));

        Assert.Equal("Ledger", cut.Find(".ss-tsw__trigger-app").TextContent);
        cut.Find(".ss-tsw__trigger").Click();
        Assert.Equal(["Atlas", "Ledger"], cut.FindAll(".ss-tsw__item-app").Select(e => e.TextContent));
        // Choosing another workspace raises OnSwitch with its AppId and closes the dropdown.
        await cut.FindAll(".ss-tsw__item")[0].ClickAsync();
        Assert.Equal([atlas.AppId], switched);
        Assert.Empty(cut.FindAll(".ss-tsw__dropdown"));

        // Once ActiveAppId names Atlas, clicking Atlas again must not raise OnSwitch, so switched
        // still holds one entry.
        cut.Render(p => p.Add(x => x.ActiveAppId, atlas.AppId));
        cut.Find(".ss-tsw__trigger").Click();
        await cut.FindAll(".ss-tsw__item")[0].ClickAsync();
        Assert.Single(switched);
    }
}
