// Stand-in for the patient manager (a separate program of the platform's maker); it is not the patient manager.
// Encrypts or decrypts a data file (SolviraData/params.json, results.json, translations...):
//   node crypt.js encrypt|decrypt <in> [out]     (no out: the result goes to standard output)
'use strict';
const fs = require('fs');
const { encrypt, decrypt } = require('./crypto');

const [mode, input, output] = process.argv.slice(2);
if (!['encrypt', 'decrypt'].includes(mode) || !input) {
  process.stderr.write('usage: node crypt.js encrypt|decrypt <in> [out]\n');
  process.exit(2);
}
const text = fs.readFileSync(input, 'utf8');
const result = mode === 'encrypt' ? encrypt(text) : decrypt(text);
if (output) {
  fs.writeFileSync(output, result);
} else {
  process.stdout.write(result);
}
