/*
 * Wraps the chat backend's HTTP endpoints for invites, contacts, blocks, reports, chats and
 * messages, plus a two-step media upload used when a message is sent. Most public methods hand a
 * lambda to RetryAsync, which runs it up to three times and writes each failure to a local file
 * through LogAsync; GetPendingInvitesAsync catches everything itself and returns an empty list
 * instead. Retries happen only when the lambda throws, so calls that turn a non-success status
 * into false or null return at once. SendMessageAsync uploads a local media file first, swaps the
 * message's path for the returned public URL, then posts the message; SaveChatMessageAsync copies
 * the server's values back onto the caller's object.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using LORNEZA.Data;

namespace LORNEZA.Services
{
    public class ApiChatsService
    {
        /// <summary>
        /// Every request path below is relative, so an injected client must carry a BaseAddress;
        /// the media PUT in UploadChatMediaToR2Async is the only request that does not go through
        /// this client.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Target of LogAsync; lines are only appended, so the file grows across runs and nothing
        /// here trims it.
        /// </summary>
        private readonly string _logFilePath;

        // ------------------------------------------------------------
        // CLIENT HELPERS
        // ------------------------------------------------------------

        public static HttpClient CreateDefaultClient(string? baseUrl = null)
        {
            // The trailing slash matters: if a base URL's path ended in a segment without a slash,
            // a relative path such as "api/chats/..." would replace that segment instead of being
            // appended to it. A caller-supplied baseUrl is used as given, so it needs its own
            // trailing slash. The ten-minute timeout covers every request sent through this
            // client.
            return new HttpClient
            {
                BaseAddress = new Uri(baseUrl ?? ApiConstants.ChatApiUrl + "/"),
                Timeout = TimeSpan.FromMinutes(10)
            };
        }

        /// <summary>
        /// A null client is rejected at once; a null logFilePath falls back to a log file beside
        /// the application binaries.
        /// </summary>
        public ApiChatsService(HttpClient httpClient, string? logFilePath = null)
        {
            _http = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logFilePath = logFilePath ?? Path.Combine(AppContext.BaseDirectory, "ApiChatsService.log");
        }

        /// <summary>
        /// Builds its own client through CreateDefaultClient and keeps the default log path.
        /// </summary>
        public ApiChatsService()
            : this(CreateDefaultClient())
        {
        }

        // ------------------------------------------------------------
        // LOGGING + RETRY HELPERS
        // ------------------------------------------------------------

        private async Task LogAsync(string message)
        {
            // Every exception from the append is swallowed, so a failing log write never turns an
            // already handled failure into a new one; each line starts with a round-trip UTC
            // timestamp.
            try
            {
                await File.AppendAllTextAsync(
                    _logFilePath,
                    $"{DateTime.UtcNow:O} - {message}{Environment.NewLine}"
                );
            }
            catch
            {
                // Ignore logging failures.
            }
        }

        /// <summary>
        /// Runs action until it returns a value or maxRetries attempts have thrown. Only exceptions
        /// count as failures: a returned false or null ends the loop at once. With the defaults the
        /// waits are 500 ms after attempt 1 and 1000 ms after attempt 2; after attempt 3 there is
        /// no wait and the last exception is rethrown to the caller.
        /// </summary>
        private async Task<T> RetryAsync<T>(
            Func<Task<T>> action,
            int maxRetries = 3,
            int delayMs = 500
        )
        {
            Exception? lastError = null;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    return await action();
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    // Each failed attempt is logged with its number and message before any wait.
                    await LogAsync($"Retry {attempt}: {ex.Message}");

                    // The delay is skipped after the final attempt, so the exception is rethrown
                    // without waiting.
                    if (attempt < maxRetries)
                    {
                        await Task.Delay(delayMs * attempt);
                    }
                }
            }

            throw lastError!;
        }

        // Void version.
        private Task RetryAsync(
            Func<Task> action,
            int maxRetries = 3,
            int delayMs = 500
        )
        {
            // Adapts a value-less action to the generic overload by returning a dummy true, so
            // both share the same attempt count, delays and logging.
            return RetryAsync(
                async () =>
                {
                    await action();
                    return true;
                },
                maxRetries,
                delayMs
            );
        }

        // ------------------------------------------------------------
        // INVITES
        // ------------------------------------------------------------

        public async Task<List<ChatInviteModel>> GetPendingInvitesAsync(int userId)
        {
            // This method does not retry: a bad id, a non-success status, an exception and a JSON
            // null body all log where applicable and yield an empty list, so callers cannot tell
            // "no invites" from a failed call.
            try
            {
                // Ids of zero or below are refused locally without sending a request.
                if (userId <= 0)
                {
                    await LogAsync($"[GetPendingInvitesAsync] Invalid userId={userId}");
                    return new List<ChatInviteModel>();
                }

                var response = await _http.GetAsync($"api/chats/invites/pending/{userId}");

                if (!response.IsSuccessStatusCode)
                {
                    await LogAsync($"[GetPendingInvitesAsync] HTTP {(int)response.StatusCode} for userId={userId}");
                    return new List<ChatInviteModel>();
                }

                return await response.Content.ReadFromJsonAsync<List<ChatInviteModel>>()
                       ?? new List<ChatInviteModel>();
            }
            catch (Exception ex)
            {
                await LogAsync($"[GetPendingInvitesAsync] Exception: {ex.Message}");
                return new List<ChatInviteModel>();
            }
        }

        public Task<List<ChatInviteModel>> GetPendingInvitesForUserAsync(int userId)
        {
            return GetPendingInvitesAsync(userId);
        }

        public Task<bool> SendInviteAsync(int fromUserId, int toUserId)
        {
            // A non-success status returns false without another attempt; only a thrown exception,
            // such as a network error or timeout, triggers a retry, and after the third failure it
            // propagates to the caller instead of becoming false.
            return RetryAsync(async () =>
            {
                var response = await _http.PostAsJsonAsync(
                    "api/chats/invites",
                    new
                    {
                        FromUserId = fromUserId,
                        ToUserId = toUserId
                    }
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> SendChatInviteAsync(int fromUserId, int toUserId)
        {
            return SendInviteAsync(fromUserId, toUserId);
        }

        public Task<bool> AcceptInviteAsync(int inviteId, int userId)
        {
            return RetryAsync(async () =>
            {
                // No body is sent; the accepting user travels in the query string.
                var response = await _http.PostAsync(
                    $"api/chats/invites/{inviteId}/accept?userId={userId}",
                    null
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> AcceptChatInviteAsync(int inviteId, int userId)
        {
            return AcceptInviteAsync(inviteId, userId);
        }

        public Task<bool> DeclineInviteAsync(int inviteId)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.PostAsync(
                    $"api/chats/invites/{inviteId}/decline",
                    null
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> DeclineChatInviteAsync(int inviteId)
        {
            return DeclineInviteAsync(inviteId);
        }

        public Task<bool> RemoveInviteAsync(int loggedInUserId, int contactId)
        {
            return RetryAsync(async () =>
            {
                // The invite is identified by the pair of users rather than by an invite id.
                var response = await _http.DeleteAsync(
                    $"api/chats/invites?loggedInUserId={loggedInUserId}&contactId={contactId}"
                );

                return response.IsSuccessStatusCode;
            });
        }

        /// <summary>
        /// Issues the very same DELETE as RemoveInviteAsync, so removing an accepted chat and
        /// removing an invite hit one endpoint.
        /// </summary>
        public Task<bool> RemoveAcceptedChatAsync(int loggedInUserId, int contactId)
        {
            return RemoveInviteAsync(loggedInUserId, contactId);
        }

        // ------------------------------------------------------------
        // CONTACTS / BLOCKS / REPORTS
        // ------------------------------------------------------------

        public Task<List<Users>> GetContactsAsync(int userId)
        {
            // GetFromJsonAsync throws on a non-success status, so here an HTTP error is retried
            // like a network fault and, after three failures, reaches the caller; a JSON null body
            // becomes an empty list.
            return RetryAsync(async () =>
            {
                return await _http.GetFromJsonAsync<List<Users>>(
                    $"api/chats/contacts/{userId}"
                ) ?? new List<Users>();
            });
        }

        public Task<List<Users>> GetContactsForUserAsync(int userId)
        {
            return GetContactsAsync(userId);
        }

        public Task<bool> RemoveContactAsync(int userId, int contactId)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.DeleteAsync(
                    $"api/chats/contacts?userId={userId}&contactId={contactId}"
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> BlockUserAsync(int userId, int blockedUserId)
        {
            return RetryAsync(async () =>
            {
                // The block is created with a JSON body, while UnblockUserAsync removes it with
                // query parameters on the same path.
                var response = await _http.PostAsJsonAsync(
                    "api/chats/block",
                    new
                    {
                        UserId = userId,
                        BlockedUserId = blockedUserId
                    }
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<List<Users>> GetBlockedContactsAsync(int userId)
        {
            return RetryAsync(async () =>
            {
                return await _http.GetFromJsonAsync<List<Users>>(
                    $"api/chats/blocked/{userId}"
                ) ?? new List<Users>();
            });
        }

        public Task<bool> UnblockUserAsync(int userId, int blockedUserId)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.DeleteAsync(
                    $"api/chats/block?userId={userId}&blockedUserId={blockedUserId}"
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> ReportUserAsync(
            int reporterId,
            int reportedUserId,
            int chatId,
            string reason,
            string notes = ""
        )
        {
            return RetryAsync(async () =>
            {
                // notes defaults to an empty string, so the body always carries a Notes value even
                // when the caller passes none.
                var response = await _http.PostAsJsonAsync(
                    "api/chats/report",
                    new
                    {
                        ReporterId = reporterId,
                        ReportedUserId = reportedUserId,
                        ChatId = chatId,
                        Reason = reason,
                        Notes = notes
                    }
                );

                return response.IsSuccessStatusCode;
            });
        }

        // ------------------------------------------------------------
        // CHATS
        // ------------------------------------------------------------

        public Task<List<ChatModel>> GetChatsForUserAsync(int userId)
        {
            // Same retry and null handling as GetContactsAsync.
            return RetryAsync(async () =>
            {
                return await _http.GetFromJsonAsync<List<ChatModel>>(
                    $"api/chats/for-user/{userId}"
                ) ?? new List<ChatModel>();
            });
        }

        /// <summary>
        /// Returns exactly what GetChatsForUserAsync returns; no filtering happens here.
        /// </summary>
        public Task<List<ChatModel>> GetAcceptedChatsForUserAsync(int userId)
        {
            return GetChatsForUserAsync(userId);
        }

        public Task<ChatModel?> GetOrCreateChatBetweenUsersAsync(int user1Id, int user2Id)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.PostAsJsonAsync(
                    "api/chats/between",
                    new
                    {
                        User1Id = user1Id,
                        User2Id = user2Id
                    }
                );

                // A non-success status yields null without a retry; only exceptions are retried.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return await response.Content.ReadFromJsonAsync<ChatModel>();
            });
        }

        public Task<LORNEZA.Models.ChatMessageModel?> GetLastMessageAsync(int chatId)
        {
            // The task is returned without being awaited, which is enough because RetryAsync
            // awaits action() itself; a JSON null body still gives a null result.
            return RetryAsync(() =>
            {
                return _http.GetFromJsonAsync<LORNEZA.Models.ChatMessageModel>(
                    $"api/chats/{chatId}/last-message"
                )!;
            });
        }

        public Task<int> GetUnreadCountAsync(int chatId, int userId)
        {
            return RetryAsync(async () =>
            {
                // The reply is read as a bare JSON number; a non-success status throws and is
                // retried.
                return await _http.GetFromJsonAsync<int>(
                    $"api/chats/{chatId}/unread-count?userId={userId}"
                );
            });
        }

        public Task<bool> DeleteChatAsync(int chatId)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.DeleteAsync($"api/chats/{chatId}");
                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> DeleteMessagesForChatAsync(int chatId)
        {
            return RetryAsync(async () =>
            {
                var response = await _http.DeleteAsync($"api/chats/{chatId}/messages");
                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> DeleteMessagesBetweenUsersAsync(int user1Id, int user2Id)
        {
            return RetryAsync(async () =>
            {
                // Messages are addressed by the two user ids rather than by a chat id.
                var response = await _http.DeleteAsync(
                    $"api/chats/messages/between?user1Id={user1Id}&user2Id={user2Id}"
                );

                return response.IsSuccessStatusCode;
            });
        }

        public Task<bool> HideChatForUserAsync(int chatId, int userId)
        {
            return RetryAsync(async () =>
            {
                // Uses PATCH with no body; the user goes in the query string.
                var response = await _http.PatchAsync(
                    $"api/chats/{chatId}/hide?userId={userId}",
                    null
                );

                return response.IsSuccessStatusCode;
            });
        }

        // ------------------------------------------------------------
        // MESSAGES
        // ------------------------------------------------------------

        public Task<List<LORNEZA.Models.ChatMessageModel>> GetMessagesAsync(
            int chatId,
            int user1Id,
            int user2Id
        )
        {
            // Both user ids are sent as query parameters alongside chatId; retry and null handling
            // match the other list fetches.
            return RetryAsync(async () =>
            {
                return await _http.GetFromJsonAsync<List<LORNEZA.Models.ChatMessageModel>>(
                    $"api/chats/{chatId}/messages?user1Id={user1Id}&user2Id={user2Id}"
                ) ?? new List<LORNEZA.Models.ChatMessageModel>();
            });
        }

        public Task<List<LORNEZA.Models.ChatMessageModel>> GetMessagesForChatAsync(
            int chatId,
            int user1Id,
            int user2Id
        )
        {
            return GetMessagesAsync(chatId, user1Id, user2Id);
        }

        // ------------------------------------------------------------
        // CHAT MEDIA - R2 PRESIGNED UPLOAD
        // ------------------------------------------------------------

        private class ChatMediaPresignRequest
        {
            /// <summary>
            /// Serialized as the presign request body by PostAsJsonAsync, whose web defaults send
            /// the property names in camelCase.
            /// </summary>
            public int UserId { get; set; }
            public int ChatId { get; set; }
            public string? FileName { get; set; }
            public string? ContentType { get; set; }
        }

        /// <summary>
        /// Shape of a successful presign reply: UploadUrl is the target of the PUT, PublicUrl is
        /// what the message ends up pointing to.
        /// </summary>
        private class ChatMediaPresignResponse
        {
            public string? UploadUrl { get; set; }
            public string? PublicUrl { get; set; }
        }

        /// <summary>
        /// Uploads one local file in two steps: asks the backend for a presigned URL, then PUTs the
        /// raw bytes to that URL with a separate client. Every failure, including a thrown
        /// exception, is logged and turned into null, leaving any retry to the caller; on success
        /// it returns PublicUrl, which can itself be null if the reply lacked it.
        /// </summary>
        private async Task<string?> UploadChatMediaToR2Async(
            int userId,
            int chatId,
            string localPath
        )
        {
            try
            {
                if (!File.Exists(localPath))
                {
                    await LogAsync("[UploadChatMedia] File not found: " + localPath);
                    return null;
                }

                var fileName = Path.GetFileName(localPath);
                // The extension is lowercased before matching, so "Clip.MOV" maps to
                // video/quicktime; unknown or missing extensions fall back to
                // application/octet-stream. The same value is sent to the presign endpoint and as
                // the PUT Content-Type, so the two agree.
                var extension = Path.GetExtension(localPath).ToLowerInvariant();

                string contentType = extension switch
                {
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".png" => "image/png",
                    ".gif" => "image/gif",
                    ".webp" => "image/webp",

                    ".mp4" => "video/mp4",
                    ".mov" => "video/quicktime",
                    ".mkv" => "video/x-matroska",
                    ".webm" => "video/webm",

                    ".mp3" => "audio/mpeg",
                    ".aac" => "audio/aac",
                    ".m4a" => "audio/mp4",
                    ".ogg" => "audio/ogg",
                    ".wav" => "audio/wav",

                    ".pdf" => "application/pdf",

                    _ => "application/octet-stream"
                };

                var presignRequest = new ChatMediaPresignRequest
                {
                    UserId = userId,
                    ChatId = chatId,
                    FileName = fileName,
                    ContentType = contentType
                };

                var presignResponse = await _http.PostAsJsonAsync(
                    "api/chats/media-presigned-url",
                    presignRequest
                );

                // The body is read as text before the status check so a failure reply can be
                // logged verbatim; on success the same text is parsed.
                var presignText = await presignResponse.Content.ReadAsStringAsync();

                if (!presignResponse.IsSuccessStatusCode)
                {
                    await LogAsync(
                        $"[UploadChatMedia] Presign failed: {presignResponse.StatusCode} - {presignText}"
                    );

                    return null;
                }

                // Case-insensitive matching accepts either uploadUrl or UploadUrl in the reply.
                var presign = JsonSerializer.Deserialize<ChatMediaPresignResponse>(
                    presignText,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    }
                );

                // A missing UploadUrl stops here, but a missing PublicUrl does not and only shows
                // up as a null return after the upload.
                if (presign == null || string.IsNullOrWhiteSpace(presign.UploadUrl))
                {
                    await LogAsync("[UploadChatMedia] Presigned URL was empty.");
                    return null;
                }

                // A client without BaseAddress is used because the presigned URL is absolute, and
                // the backend client's default headers are not added to the PUT; it is disposed
                // when the method returns.
                using var r2Client = new HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(10)
                };

                // The stream stays open until the method returns, so it covers the whole PUT.
                await using var fileStream = File.OpenRead(localPath);

                var content = new StreamContent(fileStream);
                content.Headers.ContentType =
                    new MediaTypeHeaderValue(contentType);

                content.Headers.ContentLength = fileStream.Length;

                var putRequest = new HttpRequestMessage(
                    HttpMethod.Put,
                    presign.UploadUrl
                )
                {
                    Content = content
                };

                var putResponse = await r2Client.SendAsync(putRequest);

                if (!putResponse.IsSuccessStatusCode)
                {
                    // The storage service's error body is logged to show why the PUT was refused.
                    var r2Error = await putResponse.Content.ReadAsStringAsync();

                    await LogAsync(
                        $"[UploadChatMedia] R2 PUT failed: {(int)putResponse.StatusCode} - {r2Error}"
                    );

                    return null;
                }

                return presign.PublicUrl;
            }
            catch (Exception ex)
            {
                await LogAsync("[UploadChatMedia] Exception: " + ex.Message);
                return null;
            }
        }

        // ------------------------------------------------------------
        // SEND MESSAGE
        // ------------------------------------------------------------

        public Task<LORNEZA.Models.ChatMessageModel?> SendMessageAsync(
            int chatId,
            LORNEZA.Models.ChatMessageModel message
        )
        {
            // The checks, the upload and the post all run inside one retried lambda. Invalid
            // arguments therefore get the same logging and delays before their exception reaches
            // the caller, and any failure, including a null upload result or an error status,
            // costs up to three attempts.
            return RetryAsync(async () =>
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                // From here on the caller's message object is changed in place: ChatId, and
                // possibly FileName and MediaFilePath, are overwritten.
                if (chatId <= 0)
                {
                    throw new InvalidOperationException("Invalid ChatId");
                }

                // -------------------------------------------------
                // UPLOAD LOCAL FILES TO R2 FIRST
                // -------------------------------------------------

                message.ChatId = chatId;

                // Only a non-empty path that does not start with "http" in any case and names an
                // existing file is uploaded; a remote URL or a missing file is posted unchanged.
                // Because a successful upload replaces MediaFilePath with a URL, a retry after a
                // failed post skips the upload.
                if (
                    !string.IsNullOrWhiteSpace(message.MediaFilePath)
                    && !message.MediaFilePath.StartsWith(
                        "http",
                        StringComparison.OrdinalIgnoreCase
                    )
                    && File.Exists(message.MediaFilePath)
                )
                {
                    // A blank FileName is filled from the local path before that path is replaced
                    // by the URL.
                    if (string.IsNullOrWhiteSpace(message.FileName))
                    {
                        message.FileName =
                            Path.GetFileName(message.MediaFilePath);
                    }

                    var uploadedUrl = await UploadChatMediaToR2Async(
                        message.FromUserId,
                        chatId,
                        message.MediaFilePath
                    );

                    if (string.IsNullOrWhiteSpace(uploadedUrl))
                    {
                        // Throwing here, rather than returning null, makes RetryAsync run the
                        // whole send again.
                        throw new Exception(
                            "Failed to upload chat media to R2."
                        );
                    }

                    message.MediaFilePath = uploadedUrl;
                }

                // Only these thirteen properties of the message go into the request body.
                var payload = new
                {
                    ChatMessageId = message.ChatMessageId,
                    ChatId = message.ChatId,
                    FromUserId = message.FromUserId,
                    ToUserId = message.ToUserId,
                    Content = message.Content,
                    Timestamp = message.Timestamp,
                    ClientMessageId = message.ClientMessageId,
                    Status = message.Status,
                    MessageMediaType = message.MessageMediaType,
                    MediaFilePath = message.MediaFilePath,
                    FileName = message.FileName,
                    VoiceDurationSeconds = message.VoiceDurationSeconds,
                    ReplyToMessageId = message.ReplyToMessageId
                };

                var response = await _http.PostAsJsonAsync(
                    $"api/chats/{chatId}/messages",
                    payload
                );

                // The body is read as text for the log and the exception message; the response
                // content is buffered, which lets ReadFromJsonAsync below read it again.
                var responseText = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    await LogAsync(
                        $"SendMessage failed: {response.StatusCode} {responseText}"
                    );

                    // The server's error text becomes the exception message, and throwing hands
                    // the failure to RetryAsync.
                    throw new Exception(responseText);
                }

                return await response.Content
                    .ReadFromJsonAsync<LORNEZA.Models.ChatMessageModel>();
            });
        }

        /// <summary>
        /// Sends message using its own ChatId and copies the stored version's fields back onto it.
        /// Returns false only when the reply deserializes to null; an exception left after the
        /// retries is not caught here and reaches the caller.
        /// </summary>
        public async Task<bool> SaveChatMessageAsync(
            LORNEZA.Models.ChatMessageModel message
        )
        {
            var saved = await SendMessageAsync(
                message.ChatId,
                message
            );

            if (saved == null)
            {
                return false;
            }

            // Fields are copied only when the reply holds a non-default value, so an id of 0, an
            // empty path, a media type of 0 or a zero duration in the reply keeps the local value;
            // Timestamp is the one field always overwritten.
            if (saved.ChatMessageId > 0)
            {
                message.ChatMessageId = saved.ChatMessageId;
            }

            message.Timestamp = saved.Timestamp;

            if (!string.IsNullOrEmpty(saved.MediaFilePath))
            {
                message.MediaFilePath = saved.MediaFilePath;
            }

            if (!string.IsNullOrEmpty(saved.FileName))
            {
                message.FileName = saved.FileName;
            }

            if (saved.MessageMediaType != 0)
            {
                message.MessageMediaType = saved.MessageMediaType;
            }

            if (saved.VoiceDurationSeconds > 0)
            {
                message.VoiceDurationSeconds = saved.VoiceDurationSeconds;
            }

            return true;
        }
    }
}
