-- Part of the XMPP server stand-in (stubs/xmpp): lets every user of the pubsub component
-- create nodes and publish to them (Prosody allows that to node owners only).

local service = module:depends("pubsub").get_service();

local capabilities = {};
for affiliation, caps in pairs(service.config.capabilities) do
	local copy = {};
	for action, allowed in pairs(caps) do
		copy[action] = allowed;
	end
	capabilities[affiliation] = copy;
end
for _, affiliation in ipairs({ "none", "member" }) do
	capabilities[affiliation].create = true;
	capabilities[affiliation].publish = true;
end
service.config.capabilities = capabilities;
