-- Part of the XMPP server stand-in (stubs/xmpp): who may publish on the pubsub component, and nothing more.
-- The stand-in servers' account (pubsub_publishers_account, made by start.sh) publishes on the station nodes
-- "/stream_<id>" and on the users' nodes "/user_<user>"; a user publishes on its own node "/user_<local part>"
-- (the account's other programs announce their changes there). Nodes are made on the first publish or subscribe.

local jid_split = require "util.jid".split;

local service = module:depends("pubsub").get_service();
local standins = module:get_option_string("pubsub_publishers_account");
local users_host = module:get_option_string("pubsub_users_host");
local get_affiliation = service.config.get_affiliation;

service.config.get_affiliation = function (actor, node, action)
	local user, host = jid_split(actor);
	if node and user and host == users_host
		and (node == "/user_" .. user
			or user .. "@" .. host == standins and (node:match("^/stream_%d+$") or node:match("^/user_"))) then
		return "publisher";
	end
	return get_affiliation(actor, node, action);
end;
