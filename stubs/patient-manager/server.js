// Stand-in for the patient manager (a separate program of the platform's maker); it is not the patient manager.
// A Socket.IO server on localhost:3004, as Solvira.PatientManager.Communication expects.
//
//   node server.js <session.json> [--store <file>] [--port <n>]      (PORT in the environment works too)
//
// Every event carries one argument: Encryption.Encrypt of a JSON text (see crypto.js).
// - To a module (a connection whose handshake query has moduleID) it sends parameter@initialize
//   with {"content":[<session values>]}.
// - Standard input, one command a line:
//     set KEY VALUE     parameter@update {"content":[{KEY:VALUE}]} (VALUE is JSON when it parses, else a string)
//     play | pause | stop | quit | recenter     action@<name> {"content":[]}
// - Standard output, one line each, written at once:
//     <event> <payload>        an event received from a module; payload = the decrypted JSON, compact
//     # <text>                 status: "# listening <port>", "# connected <moduleID>",
//                              "# disconnected <moduleID>", "# sent <event> <plain>", "# ..." (errors)
// - The store file (default ./session-store.json) is written empty at start, then after each received event:
//     {"moduleID", "parameters", "results", "sessionGenerate", "generateSessionAtEnd", "deviceSettings"}
'use strict';
const fs = require('fs');
const http = require('http');
const readline = require('readline');
const { Server } = require('socket.io');
const { encrypt, decrypt } = require('./crypto');

// ---- command line
const args = process.argv.slice(2);
let sessionPath = null;
let storePath = 'session-store.json';
let port = Number(process.env.PORT) || 3004;
for (let i = 0; i < args.length; i++) {
  if (args[i] === '--store') storePath = args[++i];
  else if (args[i] === '--port') port = Number(args[++i]);
  else sessionPath = args[i];
}
if (!sessionPath) {
  process.stderr.write('usage: node server.js <session.json> [--store <file>] [--port <n>]\n');
  process.exit(2);
}

// The session values sent in parameter@initialize; keys starting with "//" are comments.
const session = {};
for (const [key, value] of Object.entries(JSON.parse(fs.readFileSync(sessionPath, 'utf8')))) {
  if (!key.startsWith('//')) session[key] = value;
}

const store = {
  moduleID: null,
  parameters: {},
  results: {},
  sessionGenerate: 0,
  generateSessionAtEnd: null,
  deviceSettings: null,
};

function print(line) {
  process.stdout.write(line.replace(/[\r\n]+/g, ' ') + '\n');
}

function saveStore() {
  fs.writeFileSync(storePath, JSON.stringify(store, null, 2) + '\n');
}

// ---- received events
// The program sends Encrypt(JSON of its argument array): [{...}], [["k1"]], [], [true], ["{...}"].
function record(event, payload) {
  const first = Array.isArray(payload) ? payload[0] : undefined;
  switch (event) {
    case 'parameter@update':
      Object.assign(store.parameters, first);
      break;
    case 'result@update':
      Object.assign(store.results, first);
      break;
    case 'result@append':
      for (const [key, value] of Object.entries(first || {})) {
        const old = store.results[key];
        store.results[key] = (Array.isArray(old) ? old : old === undefined ? [] : [old]).concat([value]);
      }
      break;
    case 'result@clear':
      for (const key of Array.isArray(first) ? first : []) delete store.results[key];
      break;
    case 'action@session.generate':
      store.sessionGenerate++;
      break;
    case 'action@session.generateSessionAtEnd':
      store.generateSessionAtEnd = first;
      break;
    case 'deviceSettings@update':
      // The program sends the device settings as one JSON string.
      try {
        store.deviceSettings = typeof first === 'string' ? JSON.parse(first) : first;
      } catch {
        store.deviceSettings = first;
      }
      break;
  }
}

function onEvent(event, eventArgs) {
  let payload;
  try {
    payload = JSON.parse(decrypt(eventArgs[0]));
  } catch (e) {
    print(`# cannot decrypt ${event} ${JSON.stringify(eventArgs)}: ${e.message}`);
    return;
  }
  print(`${event} ${JSON.stringify(payload)}`);
  record(event, payload);
  saveStore();
}

// ---- server
const httpServer = http.createServer();
// allowEIO3 also lets Engine.IO v3 clients in.
const io = new Server(httpServer, { allowEIO3: true, cors: { origin: '*' } });

function send(event, content) {
  const plain = JSON.stringify({ content });
  io.to('modules').emit(event, encrypt(plain));
  print(`# sent ${event} ${plain}`);
}

io.on('connection', (socket) => {
  const moduleID = socket.handshake.query.moduleID;
  if (!moduleID) {
    print('# ignored a connection without moduleID');
    return;
  }
  print(`# connected ${moduleID}`);
  store.moduleID = moduleID;
  saveStore();
  socket.join('modules');
  socket.onAny((event, ...eventArgs) => onEvent(event, eventArgs));
  socket.on('disconnect', () => print(`# disconnected ${moduleID}`));

  const plain = JSON.stringify({ content: [session] });
  socket.emit('parameter@initialize', encrypt(plain));
  print(`# sent parameter@initialize ${plain}`);
});

saveStore();
httpServer.listen(port, 'localhost', () => print(`# listening ${port}`));

// ---- commands from standard input
const ACTIONS = ['play', 'pause', 'stop', 'quit', 'recenter'];
readline.createInterface({ input: process.stdin }).on('line', (line) => {
  const text = line.trim();
  const match = /^set\s+(\S+)\s+(.*)$/.exec(text);
  if (match) {
    let value;
    try {
      value = JSON.parse(match[2]);
    } catch {
      value = match[2];
    }
    session[match[1]] = value;
    send('parameter@update', [{ [match[1]]: value }]);
  } else if (ACTIONS.includes(text)) {
    send(`action@${text}`, []);
  } else if (text) {
    print(`# unknown command: ${text} (set KEY VALUE | ${ACTIONS.join(' | ')})`);
  }
});
