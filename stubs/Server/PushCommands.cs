// Stand-in for the app's account server (stubs/Server): the devices' push tokens, and the stand-in for the
// push service (Firebase Cloud Messaging): a queue of data messages per device token that the device's
// Firebase stand-in fetches with GET /push/{token}.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    internal sealed partial class AccountCommands
    {
        /// <summary>
        /// The device's token now reaches the user; the device's earlier tokens are dropped.
        /// </summary>
        private JsonObject SetPushToken(JsonObject b)
        {
            var email = FindSession(b).Email;
            var token = Str(b, "token");
            var deviceId = Opt(b, "deviceId");
            db.Table<PushToken>().Delete(x => x.Email == email && x.Token == token);
            if (deviceId != null)
            {
                db.Table<PushToken>().Delete(x => x.DeviceId == deviceId && x.Token != token);
            }
            db.Insert(new PushToken { Token = token, Email = email, DeviceId = deviceId, Platform = Opt(b, "platform") });
            return new JsonObject();
        }

        /// <summary>
        /// Queues for each device of the user the data message the app reads: {"message": "{silent, event-category, info}"}.
        /// </summary>
        private void Notify(string email, string category, string info, bool silent = false)
        {
            var message = new JsonObject { ["silent"] = silent, ["event-category"] = category, ["info"] = info }.ToJsonString();
            var data = new JsonObject { ["message"] = message }.ToJsonString();
            foreach (var token in db.Table<PushToken>().Where(x => x.Email == email).ToList().Select(x => x.Token).Distinct())
            {
                db.Insert(new PushMessage { Token = token, Data = data });
            }
        }

        /// <summary>
        /// The push service's side: hands over, and forgets, the data messages queued for the token.
        /// </summary>
        public JsonObject FetchPushes(string token)
        {
            lock (store.Gate)
            {
                var messages = db.Table<PushMessage>().Where(x => x.Token == token).OrderBy(x => x.Id).ToList();
                db.Table<PushMessage>().Delete(x => x.Token == token);
                return new JsonObject { ["messages"] = new JsonArray(messages.Select(x => JsonNode.Parse(x.Data)).ToArray()) };
            }
        }
    }
}
