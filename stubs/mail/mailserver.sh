#!/bin/bash
# Start/stop script for the loopback test mail server: real Debian postfix (SMTP, Dovecot SASL) + dovecot (POP3),
# configured by the templates beside this script (main.cf, master.cf, dovecot.conf, passwd). Runs as root, no systemd.
#
# Usage: mailserver.sh start [RUNDIR]   write runtime configs into RUNDIR, (re)start both servers, wait for the ports
#        mailserver.sh stop [RUNDIR]    stop both servers (the maildir in RUNDIR is kept)
#        mailserver.sh status [RUNDIR]  exit 0 when every port answers
# RUNDIR: default $MAIL_RUNDIR or /tmp/security-mail (must not sit under a 0700 folder such as /root).
# Ports on 127.0.0.1 (environment overrides):
#   MAIL_SMTP_PORT=10025        SMTP, AUTH PLAIN LOGIN CRAM-MD5, STARTTLS offered
#   MAIL_SMTPS_PORT=10465       SMTP with TLS on connect (self-signed certificate)
#   MAIL_SMTP_LOGIN_PORT=10026  SMTP offering AUTH PLAIN LOGIN only
#   MAIL_SMTP_PLAIN_PORT=10027  SMTP offering AUTH PLAIN only, no STARTTLS
#   MAIL_POP3_PORT=10110        POP3 (USER/PASS, STLS offered)
#   MAIL_SUBMISSION_PORT=587    SMTP offering no AUTH: mail.vendor.example:587 and mail.example:587, where the tools send
#                               their reports when the company's own mail settings fail
# Any recipient in any domain lands in RUNDIR/Maildir, which POP3 serves for every account in ./passwd
# (user@vendor.example / password, company@litesnavi.example / company-pass, support@vendor.example / support-pass);
# each account also logs in to SMTP with AUTH PLAIN, LOGIN or CRAM-MD5. Logs: RUNDIR/postfix.log, RUNDIR/dovecot.log.
# The self-signed TLS certificate (RUNDIR/tls, for localhost, 127.0.0.1, mail.vendor.example, mail.example; not a CA)
# is put in this user's Mono trust store (~/.config/.mono/new-certs/Trust), so that Mono's default validation accepts it.
# Needs: postfix dovecot-core dovecot-pop3d openssl.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
CMD=${1:-status}
RUNDIR=${2:-${MAIL_RUNDIR:-/tmp/security-mail}}
SMTP_PORT=${MAIL_SMTP_PORT:-10025}
SMTPS_PORT=${MAIL_SMTPS_PORT:-10465}
SMTP_LOGIN_PORT=${MAIL_SMTP_LOGIN_PORT:-10026}
SMTP_PLAIN_PORT=${MAIL_SMTP_PLAIN_PORT:-10027}
POP3_PORT=${MAIL_POP3_PORT:-10110}
SUBMISSION_PORT=${MAIL_SUBMISSION_PORT:-587}
PORTS="$SMTP_PORT $SMTPS_PORT $SMTP_LOGIN_PORT $SMTP_PLAIN_PORT $POP3_PORT $SUBMISSION_PORT"
MAILUID=$(id -u nobody); MAILGID=$(id -g nobody)

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
allup() { for p in $PORTS; do answers "$p" || return 1; done; }

alive() { for p in "$@"; do kill -0 "$p" 2>/dev/null && return 0; done; return 1; }

stop() {
    if [ -f "$RUNDIR/queue/pid/master.pid" ] && alive $(cat "$RUNDIR/queue/pid/master.pid"); then
        postfix -c "$RUNDIR/postfix" stop >/dev/null 2>&1 || true
        i=0; while alive $(cat "$RUNDIR/queue/pid/master.pid") && [ $i -lt 50 ]; do sleep 0.1; i=$((i+1)); done
    fi
    if [ -f "$RUNDIR/dovecot-run/master.pid" ]; then
        master=$(cat "$RUNDIR/dovecot-run/master.pid")
        pids="$master $(pgrep -P "$master" | tr '\n' ' ')"
        kill $pids 2>/dev/null || true
        i=0; while alive $pids && [ $i -lt 50 ]; do sleep 0.1; i=$((i+1)); done
        kill -9 $pids 2>/dev/null || true
    fi
    rm -rf "$RUNDIR/dovecot-run"
}

subst() {
    sed -e "s|@RUNDIR@|$RUNDIR|g" -e "s|@UID@|$MAILUID|g" -e "s|@GID@|$MAILGID|g" \
        -e "s|@SMTP_PORT@|$SMTP_PORT|g" -e "s|@SMTPS_PORT@|$SMTPS_PORT|g" -e "s|@POP3_PORT@|$POP3_PORT|g" \
        -e "s|@SMTP_LOGIN_PORT@|$SMTP_LOGIN_PORT|g" -e "s|@SMTP_PLAIN_PORT@|$SMTP_PLAIN_PORT|g" -e "s|@SUBMISSION_PORT@|$SUBMISSION_PORT|g" "$HERE/$1" > "$2"
}

start() {
    stop
    # mail.vendor.example (the vendor's mail server in the tools' settings and the sample LitesNavi installation's
    # POP3 server, stubs/sample) and mail.example (class_Share.fn_SendCompleteMail's fixed sender) are this machine:
    # one line each in /etc/hosts, added once.
    grep -q '[[:space:]]mail\.vendor\.example$' /etc/hosts || echo '127.0.0.1 mail.vendor.example' >> /etc/hosts
    grep -q '[[:space:]]mail\.example$' /etc/hosts || echo '127.0.0.1 mail.example' >> /etc/hosts
    mkdir -p "$RUNDIR/postfix" "$RUNDIR/queue" "$RUNDIR/data" "$RUNDIR/dovecot-state" "$RUNDIR/tls" "$RUNDIR/Maildir"
    chmod 755 "$RUNDIR"
    chown postfix "$RUNDIR/data"
    chown "$MAILUID:$MAILGID" "$RUNDIR/Maildir"
    openssl x509 -in "$RUNDIR/tls/cert.pem" -noout -ext subjectAltName 2>/dev/null | grep -q mail.example || openssl req -x509 \
        -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext basicConstraints=critical,CA:FALSE \
        -addext subjectAltName=DNS:localhost,DNS:127.0.0.1,IP:127.0.0.1,DNS:mail.vendor.example,DNS:mail.example \
        -keyout "$RUNDIR/tls/key.pem" -out "$RUNDIR/tls/cert.pem" >/dev/null 2>&1
    trust="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/new-certs/Trust"
    mkdir -p "$trust" && cp "$RUNDIR/tls/cert.pem" "$trust/$(openssl x509 -in "$RUNDIR/tls/cert.pem" -noout -hash).0"
    subst main.cf "$RUNDIR/postfix/main.cf"
    subst master.cf "$RUNDIR/postfix/master.cf"
    subst dovecot.conf "$RUNDIR/dovecot.conf"
    cp "$HERE/passwd" "$RUNDIR/passwd"
    # The daemons must not keep descriptors the caller had open (a lock, a pipe): a subshell closes all but 0-2.
    (
        for fd in $(ls /proc/$BASHPID/fd); do [ "$fd" -gt 2 ] && eval "exec $fd>&-"; done 2>/dev/null
        postfix -c "$RUNDIR/postfix" start </dev/null >/dev/null 2>&1 || { echo "postfix did not start: run  script -qc 'postfix -c $RUNDIR/postfix check' /dev/null" >&2; exit 1; }
        dovecot -c "$RUNDIR/dovecot.conf" </dev/null >/dev/null 2>&1
    ) || exit 1
    i=0; until allup; do
        i=$((i+1)); [ $i -lt 100 ] || { echo "mail servers did not answer; see $RUNDIR/*.log" >&2; exit 1; }
        sleep 0.1
    done
    echo "mail servers up in $RUNDIR (SMTP $SMTP_PORT, SMTPS $SMTPS_PORT, LOGIN/PLAIN $SMTP_LOGIN_PORT/$SMTP_PLAIN_PORT, POP3 $POP3_PORT, submission $SUBMISSION_PORT)"
}

case "$CMD" in
    start) start ;;
    stop) stop ;;
    status) allup ;;
    *) echo "usage: $0 start|stop|status [RUNDIR]" >&2; exit 2 ;;
esac
