/*
 * Checks ApiCommentsService for comments, nested replies, counts and comment likes, all through
 * the server. It also checks that blank text is refused on the client, before any HTTP request is
 * made.
 */
using LORNEZA.Services;
using Xunit;

namespace LORNEZA.Tests;

public class CommentsTests
{
    private readonly ApiCommentsService _comments = new();

    [Fact]
    public async Task Comments_replies_counts_and_likes_go_through_the_server()
    {
        var author = TestHost.NewUser();
        var fan = TestHost.NewUser("Lebo");
        // A fresh id from the store means no earlier comments belong to this video.
        int videoId = TestHost.Store.NextId();

        // Surrounding spaces are trimmed before the comment is stored.
        Assert.True(await _comments.AddCommentAsync(videoId, author.Id, "  first!  "));
        var top = Assert.Single(await _comments.GetCommentsForVideoAsync(videoId));
        Assert.Equal("first!", top.Text);
        Assert.Equal(author.FullName, top.UserName);

        Assert.True(await _comments.AddReplyAsync(videoId, fan.Id, "welcome", top.Id));
        Assert.Equal("welcome", Assert.Single(await _comments.GetRepliesForCommentAsync(top.Id)).Text);
        Assert.Equal("welcome", Assert.Single(Assert.Single(await _comments.GetCommentsForVideoAsync(videoId)).Replies).Text);
        // The count includes replies: one comment plus one reply gives 2.
        Assert.Equal(2, await _comments.GetCommentCountAsync(videoId));

        Assert.True(await _comments.LikeCommentAsync(top.Id, fan.Id));
        Assert.Equal(1, await _comments.GetCommentLikeCountAsync(top.Id));
        Assert.True(await _comments.HasUserLikedCommentAsync(top.Id, fan.Id));
        Assert.Equal(fan.Id, Assert.Single(await _comments.GetCommentLikersAsync(top.Id)).Id);
        // Of the ids passed in, only those the user liked come back; an id with no comment is
        // dropped.
        Assert.Equal([top.Id], await _comments.GetLikedCommentIdsAsync(fan.Id, [top.Id, top.Id + 1000]));

        Assert.True(await _comments.UnlikeCommentAsync(top.Id, fan.Id));
        Assert.Equal(0, await _comments.GetCommentLikeCountAsync(top.Id));
        Assert.False(await _comments.HasUserLikedCommentAsync(top.Id, fan.Id));
    }

    [Fact]
    public async Task Blank_text_is_refused_without_a_request()
    {
        var handler = new CountingHandler();
        // The counting handler records any request the service makes and never reaches the server.
        var comments = new ApiCommentsService(new HttpClient(handler) { BaseAddress = new Uri(TestHost.Url) });

        Assert.False(await comments.AddCommentAsync(1, 1, "   "));
        Assert.False(await comments.AddReplyAsync(1, 1, "", 5));
        // Zero requests shows that blank text is refused before anything is sent.
        Assert.Equal(0, handler.Requests);
    }

    private class CountingHandler : HttpMessageHandler
    {
        public int Requests;

        /// <summary>
        /// Counts each request and answers 200 OK at once, with no network.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests++;
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK));
        }
    }
}
