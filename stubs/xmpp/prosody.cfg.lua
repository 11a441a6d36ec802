-- Stands in for the product's XMPP server (real-time events over XEP-0060 pubsub).
-- Loopback only, no certificates (so no STARTTLS is offered), SASL PLAIN allowed without TLS.
-- start.sh sets IXROVEX_XMPP_DIR: data, pid and log files live under that folder.

run_as_root = true
daemonize = true
plugin_paths = { ENV_IXROVEX_XMPP_STUBS .. "/modules" }
data_path = ENV_IXROVEX_XMPP_DIR .. "/data"
pidfile = ENV_IXROVEX_XMPP_DIR .. "/prosody.pid"
certificates = ENV_IXROVEX_XMPP_DIR .. "/certs"
log = {
	info = ENV_IXROVEX_XMPP_DIR .. "/prosody.log";
	error = ENV_IXROVEX_XMPP_DIR .. "/prosody.err";
}

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_direct_tls_ports = { }
legacy_ssl_ports = { }
s2s_ports = { }
http_ports = { }
https_ports = { }
component_ports = { }

modules_enabled = {
	"disco";
	"roster";
	"saslauth";
	"ping";
	"posix";
}
modules_disabled = { "s2s"; "tls" }

c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_hashed"
storage = "internal"

-- Accounts (testuser, testuser2; standins, under which the stand-in servers publish) are made by start.sh with prosodyctl.
VirtualHost "localhost"
	modules_enabled = { "pubsub_user_node" }

-- SASL ANONYMOUS: the client gets a server-assigned local part.
VirtualHost "anon.localhost"
	authentication = "anonymous"

-- Pubsub service of the regular host: nodes are made on the first subscribe or publish, every user may
-- subscribe; the stand-in servers publish on the station and user nodes, a user on its own node.
Component "pubsub.localhost" "pubsub"
	autocreate_on_publish = true
	autocreate_on_subscribe = true
	modules_enabled = { "pubsub_publishers" }
	pubsub_publishers_account = "standins@localhost"
	pubsub_users_host = "localhost"
