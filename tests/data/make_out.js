// Remakes network.out from network.inp with the EPANET engine of npm's epanet-js:
//   npm install epanet-js@0.9.0 && NODE_PATH=$PWD/node_modules node tests/data/make_out.js
const fs = require('fs');
const path = require('path');
const { Project, Workspace } = require('epanet-js');

(async () => {
  const ws = new Workspace();
  await ws.loadModule();
  const model = new Project(ws);
  ws.writeFile('network.inp', fs.readFileSync(path.join(__dirname, 'network.inp'), 'utf8'));
  model.runProject('network.inp', 'network.rpt', 'network.out');
  fs.writeFileSync(path.join(__dirname, 'network.out'), ws.readFile('network.out', 'binary'));
})();
