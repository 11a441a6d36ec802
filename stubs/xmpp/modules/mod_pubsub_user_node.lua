-- Part of the XMPP server stand-in (stubs/xmpp): when a user of this host binds a resource,
-- subscribes the user's bare JID to the node "/user_<local part>" of "pubsub.<this host>"
-- (the node is made if missing). The client only listens on that node, it never subscribes it.

local jid_bare = require "util.jid".bare;
local modulemanager = require "core.modulemanager";

local pubsub_host = module:get_option_string("user_node_pubsub_host", "pubsub." .. module.host);

module:hook("resource-bind", function (event)
	local session = event.session;
	local pubsub = modulemanager.get_module(pubsub_host, "pubsub");
	if not pubsub or not session.username then
		return;
	end
	local node = "/user_" .. session.username;
	local ok, err = pubsub.get_service():add_subscription(node, true, jid_bare(session.full_jid));
	if not ok then
		module:log("warn", "Could not subscribe %s to %s: %s", session.full_jid, node, tostring(err));
	end
end);
