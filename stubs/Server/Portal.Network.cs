// Stand-in for the MiviRia portal (continued): the user's network – friends, contacts, the
// messages between two users and the blocks between them. A user who is blocked may send the
// blocker one message of apology; after that, nothing more until the block is lifted.
using System.Collections.Generic;
using System.Linq;

namespace MiviRia.Server
{
    internal partial class Portal
    {
        private static readonly string[] FamilyWords = { "Babička", "Dcera", "Syn", "Rodina" };

        /// <summary>The e-mails of the user's family: friends whose relationship is a family one.</summary>
        private List<string> Family(User user)
        {
            return server.Data.friendships
                .Where(f => Same(f.userEmail, user.email) && FamilyWords.Contains(f.relationship))
                .Select(f => f.friendEmail).ToList();
        }

        /// <summary>GET /api/friends: everyone the user has a friendship with, and what they are to the user.</summary>
        private void Friends(Call call, User user)
        {
            var friends = new List<object>();
            foreach (Friendship f in server.Data.friendships.Where(f => Same(f.userEmail, user.email)))
            {
                User friend = FindUser(f.friendEmail);
                if (friend == null) continue;
                friends.Add(new Dictionary<string, object> { { "id", friend.id }, { "friendName", friend.name }, { "friendEmail", friend.email }, { "relationship", f.relationship } });
            }
            call.Json(200, new Dictionary<string, object> { { "friends", friends } });
        }

        /// <summary>GET /api/contacts: all users of the network, with the user's relationship to each, if any.</summary>
        private void Contacts(Call call, User user)
        {
            var data = server.Data.users.Select(u => new Dictionary<string, object>
            {
                { "id", u.id }, { "name", u.name }, { "email", u.email }, { "role", u.role }, { "phoneNumber", u.phoneNumber },
                { "relationship", server.Data.friendships.Where(f => Same(f.userEmail, user.email) && Same(f.friendEmail, u.email)).Select(f => f.relationship).FirstOrDefault() ?? "" }
            }).ToList();
            call.Json(200, new Dictionary<string, object> { { "data", data } });
        }

        /// <summary>GET /api/messages?partnerEmail=: the conversation of the user and the partner, oldest first.</summary>
        private void Messages(Call call, User user)
        {
            string partner = call.Query("partnerEmail") ?? "";
            var thread = server.Data.messages
                .Where(m => (Same(m.senderEmail, user.email) && Same(m.receiverEmail, partner)) || (Same(m.senderEmail, partner) && Same(m.receiverEmail, user.email)))
                .OrderBy(m => m.timestamp).ToList();
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "messages", thread } });
        }

        private Block FindBlock(string blockerEmail, string blockedEmail)
        {
            return server.Data.blocks.Find(b => Same(b.blockerEmail, blockerEmail) && Same(b.blockedEmail, blockedEmail));
        }

        /// <summary>POST /api/messages {receiverEmail, content}.</summary>
        private void SendMessage(Call call, User user)
        {
            var body = call.JsonBody();
            object receiverEmail, content;
            body.TryGetValue("receiverEmail", out receiverEmail);
            body.TryGetValue("content", out content);
            User receiver = FindUser(receiverEmail as string);
            string text = (content as string ?? "").Trim();
            if (receiver == null || text.Length == 0)
            {
                call.Json(400, Call.Fail("Zadejte příjemce a text zprávy."));
                return;
            }
            if (FindBlock(user.email, receiver.email) != null)
            {
                call.Json(403, Call.Fail("Tento kontakt máte v seznamu zablokovaných."));
                return;
            }
            Block theirs = FindBlock(receiver.email, user.email);
            if (theirs != null)
            {
                if (theirs.apologySent)
                {
                    call.Json(403, Call.Fail("Uživatel si vás zablokoval."));
                    return;
                }
                theirs.apologySent = true;
            }
            var message = Deliver(user, receiver, text);
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "data", message } });
        }

        /// <summary>Stores a message from the sender to the receiver.</summary>
        private Message Deliver(User sender, User receiver, string text)
        {
            var message = new Message { id = NewId("m"), senderEmail = sender.email, senderName = sender.name, receiverEmail = receiver.email, content = text, timestamp = Now() };
            server.Data.messages.Add(message);
            return message;
        }

        /// <summary>GET /api/blocks?targetEmail=: the blocks between the user (the sender) and the target (the receiver).</summary>
        private void Blocks(Call call, User user)
        {
            string target = call.Query("targetEmail") ?? "";
            Block theirs = FindBlock(target, user.email);
            call.Json(200, new Dictionary<string, object>
            {
                { "success", true },
                { "isBlockedBySender", FindBlock(user.email, target) != null },
                { "isBlockedByReceiver", theirs != null },
                { "canSendApology", theirs != null && !theirs.apologySent }
            });
        }
    }
}
