// Stand-in for the patient manager (a separate program of the platform's maker); it is not the patient manager.
// Same encryption as Solvira.PatientManager.Encryption: AES-256-CBC, PKCS7, key = SHA-256 of the
// UTF-8 phrase below, output Base64(IV16 || cipher).
'use strict';
const crypto = require('crypto');

const KEY = crypto.createHash('sha256').update('Solvira.PatientManager.Encryption', 'utf8').digest();

function encrypt(text) {
  const iv = crypto.randomBytes(16);
  const cipher = crypto.createCipheriv('aes-256-cbc', KEY, iv);
  return Buffer.concat([iv, cipher.update(text, 'utf8'), cipher.final()]).toString('base64');
}

function decrypt(text) {
  const input = Buffer.from(text.trim(), 'base64');
  const decipher = crypto.createDecipheriv('aes-256-cbc', KEY, input.subarray(0, 16));
  return Buffer.concat([decipher.update(input.subarray(16)), decipher.final()]).toString('utf8');
}

module.exports = { encrypt, decrypt };
