// TxInterp: the transaction-script interpreter that TxEng starts as `node TxInterp.js <watcherId>`.
// It listens on TxEng's channel socket TxEng.Operations-<watcherId>, takes one TxiExecuteTxScriptMessage,
// opens a WebDriver session through TxEng (TxiExecuteWebDriverCommandMessage, each answered by a
// TxiWebDriverCommandResponseMessage), runs the script's commands one after another, deletes the session
// and answers with a TxiScriptCompleteMessage that carries the envelope and the status. A
// TxiStopTestExecutionMessage ends a running script with its error code.
// Wire format (075 MessageJsonSerializer): per message a big-endian Int32 length, the UTF-8 JSON body and
// the terminator; a body starting with "[{" is a plain JSON array. One connection per batch, written then closed.
'use strict';
const net = require('net');
const fs = require('fs');
const vm = require('vm');
const crypto = require('crypto');

const Self = 'TxEng';
const env = process.env;
const prefix = env.SocketTransport_EndpointPathPrefix || '/var/tmp/MivoRia/';
const suffix = env.SocketTransport_EndpointPathSuffix || '.sock';
const terminator = Buffer.from(env.MessageJsonSerializer_MessageTerminator || '', 'utf8');
const watcherId = process.argv[2];
if (!watcherId) { console.error('usage: node TxInterp.js <watcherId>'); process.exit(2); }
const inputPath = prefix + Self + '.Operations-' + watcherId + suffix;
const outputPath = prefix + Self + '.Operations' + suffix;

const id = (value) => ({ Value: value });
let script = null;          // the TxiExecuteTxScriptMessage being run
const pending = new Map();  // command message id -> resolve(response message)
let stop = null;            // set by a TxiStopTestExecutionMessage: { code, message }
let stopWaiter;
const stopSignal = new Promise((resolve) => { stopWaiter = resolve; });

function decode(data) {
  if (data.length >= 2 && data[0] === 0x5b && data[1] === 0x7b) return JSON.parse(data.toString('utf8'));
  const messages = [];
  for (let pos = 0; pos + 4 <= data.length;) {
    const length = data.readInt32BE(pos); pos += 4;
    messages.push(JSON.parse(data.toString('utf8', pos, pos + length))); pos += length;
    // binary buffers (length + bytes) may follow until the terminator; none of the Txi messages has any
    while (pos < data.length && !data.subarray(pos, pos + terminator.length).equals(terminator)) pos += 4 + data.readInt32BE(pos);
    pos += terminator.length;
  }
  return messages;
}

function send(typeName, body, attempt = 1) {
  const message = Object.assign({ MessageId: id(crypto.randomUUID()), TypeId: id(Self + ':' + typeName),
                                  Destination: id(Self), Source: id(Self) }, body);
  const json = Buffer.from(JSON.stringify(message), 'utf8');
  const length = Buffer.alloc(4); length.writeInt32BE(json.length);
  const socket = net.createConnection(outputPath, () => socket.end(Buffer.concat([length, json, terminator])));
  socket.on('error', (e) => attempt < 30 ? setTimeout(() => send(typeName, body, attempt + 1), 500) : console.error('send failed: ' + e.message));
}

class CommandError extends Error {
  constructor(code, message) { super(message); this.code = code; }
}

const stopped = () => stopSignal.then(() => { throw new CommandError(stop.code, stop.message); });

// Sends one WebDriver command (as NonBrowserWebDriverRemote maps them, e.g. POST session, POST url,
// POST cp/setoption, DELETE session) and waits for its response; an error response fails the script.
async function command(method, path, parameters, ignoreStop) {
  if (stop && !ignoreStop) throw new CommandError(stop.code, stop.message);
  const messageId = crypto.randomUUID();
  const response = new Promise((resolve) => pending.set(messageId, resolve));
  send('TxiExecuteWebDriverCommandMessage', { MessageId: id(messageId), Method: method, CommandPath: path,
    RequestData: parameters === undefined ? null : JSON.stringify(parameters), SenderId: script.MessageId, SessionId: null });
  const reply = await (ignoreStop ? response : Promise.race([response, stopped()]));
  const value = reply.ResponseData ? JSON.parse(reply.ResponseData).value : null;
  if (reply.ResponseCode !== 200) {
    // monitors report test errors as "TestErrorException:<error code>=<details>"
    const text = (value && value.message) || '';
    const match = /^TestErrorException:([^=]*)=(.*)$/s.exec(text);
    throw match ? new CommandError(match[1], match[2]) : new CommandError((value && value.error) || 'unknown error', text);
  }
  return value;
}

// The script's commands; each call is queued behind the previous one, so plain call lists run in order
// and `await` gives a command's value.
function scriptApi(context) {
  let queue = Promise.resolve();
  const q = (fn) => (...args) => {
    const p = queue = queue.then(() => fn(...args));
    p.catch(() => {});       // a failure is reported once, through done()
    return p;
  };
  const api = {
    context,
    open: q((url) => command('POST', 'url', { url })),
    navigate: q((url) => command('POST', 'url', { url })),
    // names the step that the next navigation creates (a step of its own would stay empty)
    startStep: q((stepName) => command('POST', 'cp/startstep', { stepName, skipStepCreation: true })),
    setStepName: q((value) => command('POST', 'cp/setstepname', { value })),
    setOption: q((name, value) => command('POST', 'cp/setoption', { name, value: String(value) })),
    setHeader: q((name, value) => command('POST', 'cp/setheader', { name, value: String(value) })),
    getResponseContent: q((sourceType, pattern) => command('POST', 'cp/getresponsecontent', { sourceType, pattern })
      .then((v) => v && v.extractedValue)),
    pause: q((ms) => Promise.race([new Promise((resolve) => setTimeout(resolve, Number(ms))), stopped()])),
    command: q((method, path, parameters) => command(method, path, parameters)),
  };
  return { api, done: () => queue };
}

async function run(message) {
  script = message;
  const envelope = message.TxEnvelope || {};
  const context = envelope.Context || {};
  let statusCode = null, statusMessage = null, session = false;
  const maxTime = Number(context['TxEng:MaxTestTimeMSec']) || 0;
  const timer = maxTime > 0 ? setTimeout(() => onStop('common.results.error.other.too-much-time', 'test time exceeded'), maxTime) : null;
  try {
    await command('POST', 'session', { desiredCapabilities: { browserName: context['TxEng:MonitorSchemeId'] } });
    session = true;
    const { api, done } = scriptApi(context);
    let code;
    try { code = new vm.Script('(async () => {\n' + (envelope.Script || '') + '\n})()'); }
    catch (e) { throw new CommandError('common.results.error.tx.error.syntax-error', e.message); }
    let failure = null;
    try { await Promise.race([code.runInNewContext(api), stopped()]); } catch (e) { failure = e; }
    await done();           // commands queued before a runtime error still run, then the error is reported
    if (failure) throw failure;
  } catch (e) {
    statusCode = e instanceof CommandError ? e.code : 'common.results.error.tx.error.script-error';
    statusMessage = e.message;
  } finally {
    if (session) {  // the session is closed even after an error or a stop
      try { await Promise.race([command('DELETE', 'session', undefined, true), new Promise((r) => setTimeout(r, 10000))]); } catch (e) { /* reported above */ }
    }
    clearTimeout(timer);
  }
  send('TxiScriptCompleteMessage', { SenderId: message.MessageId, StatusCode: statusCode, StatusMessage: statusMessage,
    TxEnvelope: { Context: envelope.Context, Script: envelope.Script } });
  server.close();           // the channel is done; TxEng ends this process when it has the results
  setTimeout(() => process.exit(0), 1000);
}

function onStop(code, message) {
  if (!stop) { stop = { code: code || 'common.results.error.unknown-failure', message: message || 'stopped' }; stopWaiter(); }
}

function receive(message) {
  const type = String((message.TypeId && message.TypeId.Value) || '').split(':').pop();
  if (type === 'TxiExecuteTxScriptMessage' || type === 'TxiExecuteScriptMessage') {
    if (!script) run(message).catch((e) => { console.error(e); process.exit(1); });
  } else if (type === 'TxiWebDriverCommandResponseMessage') {
    const resolve = pending.get(message.SenderId && message.SenderId.Value);
    if (resolve) { pending.delete(message.SenderId.Value); resolve(message); }
  } else if (type === 'TxiStopTestExecutionMessage') {
    onStop(message.ErrorCode, message.ErrorMessage);
  } else {
    console.error('unexpected message ' + type);
  }
}

try { fs.unlinkSync(inputPath); } catch (e) { /* no leftover socket */ }
const server = net.createServer((socket) => {
  const chunks = [];
  socket.on('data', (c) => chunks.push(c));
  socket.on('end', () => { try { decode(Buffer.concat(chunks)).forEach(receive); } catch (e) { console.error('bad message: ' + e.message); } });
  socket.on('error', () => {});
});
server.listen(inputPath);
process.on('exit', () => { try { fs.unlinkSync(inputPath); } catch (e) { /* gone */ } });
for (const signal of ['SIGTERM', 'SIGINT']) process.on(signal, () => process.exit(0));
// TxEng owns this process: once it is gone (this process is re-parented) there is nobody to answer
const parent = process.ppid;
setInterval(() => { if (process.ppid !== parent) process.exit(3); }, 2000).unref();
