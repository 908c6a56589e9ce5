// Stand-in for the MiviRia portal (continued): calendar reminders. A user sees the reminders they
// made, those aimed at them, and the ones their family made for the whole family.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiviRia.Server
{
    internal partial class Portal
    {
        private List<Reminder> VisibleReminders(User user)
        {
            List<string> family = Family(user);
            return server.Data.reminders.Where(r => Same(r.creatorEmail, user.email) || Same(r.targetEmail, user.email)
                || (r.targetType == "FAMILY" && family.Any(f => Same(f, r.creatorEmail)))).ToList();
        }

        /// <summary>GET /api/reminders: the user's reminders, by date and time.</summary>
        private void Reminders(Call call, User user)
        {
            var data = VisibleReminders(user).OrderBy(r => r.date + " " + r.time).ToList();
            call.Json(200, new Dictionary<string, object> { { "data", data } });
        }

        /// <summary>POST /api/reminders: {id, toggle:true} flips completed; otherwise the add dialog's fields make a new reminder.</summary>
        private void SaveReminder(Call call, User user)
        {
            var body = call.JsonBody();
            Func<string, string> field = name => { object v; return body.TryGetValue(name, out v) && v != null ? v.ToString().Trim() : ""; };
            Reminder reminder;
            if (body.ContainsKey("toggle"))
            {
                reminder = VisibleReminders(user).Find(r => r.id == field("id"));
                if (reminder == null)
                {
                    call.Json(404, Call.Fail("Upomínka nenalezena."));
                    return;
                }
                reminder.completed = !reminder.completed;
            }
            else
            {
                if (field("title").Length == 0)
                {
                    call.Json(400, Call.Fail("Vyplňte, co je potřeba udělat."));
                    return;
                }
                reminder = new Reminder
                {
                    id = NewId("r"), title = field("title"), description = field("description"), date = field("date"), time = field("time"),
                    category = field("category").Length > 0 ? field("category") : "OSTATNI",
                    creatorName = user.name, creatorEmail = user.email,
                    targetType = field("targetType").Length > 0 ? field("targetType") : "PERSONAL",
                    targetEmail = field("targetEmail").Length > 0 ? field("targetEmail") : user.email,
                    targetName = field("targetName").Length > 0 ? field("targetName") : user.name
                };
                server.Data.reminders.Add(reminder);
            }
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "data", reminder } });
        }

        /// <summary>DELETE /api/reminders?id=</summary>
        private void DeleteReminder(Call call, User user)
        {
            Reminder reminder = VisibleReminders(user).Find(r => r.id == call.Query("id"));
            if (reminder == null)
            {
                call.Json(404, Call.Fail("Upomínka nenalezena."));
                return;
            }
            server.Data.reminders.Remove(reminder);
            call.Json(200, new Dictionary<string, object> { { "success", true } });
        }
    }
}
