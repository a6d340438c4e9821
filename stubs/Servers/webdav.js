// The WebDAV server for the app's WebDAV sync: no stand-in, the npm package webdav-server (npm ci
// installs it) serving one folder to one user with HTTP Basic authentication. Dead properties
// (PROPPATCH) are kept while it runs.
//     node stubs/Servers/webdav.js PORT FOLDER USER PASSWORD
const fs = require('fs');
const webdav = require('webdav-server').v2;

const [port, folder, user, password] = process.argv.slice(2);
if (!port || !folder || !user || password === undefined) {
    console.error('usage: node webdav.js PORT FOLDER USER PASSWORD');
    process.exit(2);
}
fs.mkdirSync(folder, { recursive: true });
const users = new webdav.SimpleUserManager();
const privileges = new webdav.SimplePathPrivilegeManager();
privileges.setRights(users.addUser(user, password, false), '/', ['all']);
const server = new webdav.WebDAVServer({
    hostname: '127.0.0.1',
    port: Number(port),
    requireAuthentification: true,
    httpAuthentication: new webdav.HTTPBasicAuthentication(users, 'WebDAV'),
    privilegeManager: privileges,
    rootFileSystem: new webdav.PhysicalFileSystem(folder),
});
server.start((http) => {
    http.on('request', (request, response) => response.on('finish', () => console.log(`${request.method} ${request.url} ${response.statusCode}`)));
    console.log(`WebDAV: http://127.0.0.1:${port}/ serving ${folder} to ${user}`);
});
