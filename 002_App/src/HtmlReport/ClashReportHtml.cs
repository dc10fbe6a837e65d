using System.Linq;
using System.Text;
using Resources;
using Reporting;

namespace HtmlReport
{
    // Presentation of the clash report: stylesheet, script and markup of the
    // HTML page, plus CSV, string and number formatting helpers.
    public static class ClashReportHtml
    {
        // Stylesheet of the interactive HTML report.
        private const string ReportStyles = @"
:root{--bg:#16161f;--panel:#1c1c27;--panel2:#22222f;--line:#32324a;--txt:#e2e4f0;
 --dim:#8a8fa8;--blue:#7fb0fb;--grn:#9fe6a0;--red:#f58ba4;--yel:#f5dfa0;--mv:#c4a7f5;}
*{box-sizing:border-box}
html,body{margin:0;padding:0}
body{background:var(--bg);color:var(--txt);padding:26px 24px 60px;
 font:15px/1.6 var(--fh)}
.wrap{max-width:1600px;margin:0 auto}
h1{font-size:22px;font-weight:800;color:var(--mv);margin:0 0 4px;letter-spacing:.4px}
.tagline{color:var(--dim);font-size:13px;margin:0 0 20px}
h2{font-size:15px;font-weight:750;color:var(--yel);margin:30px 0 10px;
 padding-bottom:8px;border-bottom:1px solid var(--line)}
h3{font-size:13px;color:var(--dim);margin:0 0 8px;text-transform:uppercase;
 letter-spacing:.7px;font-weight:750}
.stats{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:8px}
.stat{background:var(--panel);border:1px solid var(--line);border-radius:12px;
 padding:12px 18px;min-width:150px}
.stat .v{font-size:22px;font-weight:800;line-height:1.2}
.stat .k{color:var(--dim);font-size:11px;text-transform:uppercase;letter-spacing:.8px}
.v.d{color:var(--mv)}.v.c{color:var(--red)}.v.m{color:var(--blue)}.v.o{color:var(--yel)}.v.g{color:var(--grn)}
.layout{display:grid;grid-template-columns:290px 1fr;gap:18px;align-items:start}
.side{background:var(--panel);border:1px solid var(--line);border-radius:12px;
 padding:14px;position:sticky;top:16px;max-height:88vh;overflow:auto}
.fgroup{margin-bottom:16px}
.fgroup .hd{display:flex;justify-content:space-between;align-items:center;gap:8px;
 margin-bottom:6px}
.fgroup .hd b{font-size:12px;color:var(--txt);font-weight:700}
.mini{background:transparent;border:1px solid var(--line);color:var(--dim);
 border-radius:6px;padding:3px 8px;font-size:11px;cursor:pointer;font-family:inherit}
.mini:hover{color:var(--txt);border-color:var(--dim)}
.list{max-height:210px;overflow:auto;border:1px solid var(--line);border-radius:8px;
 padding:6px;background:var(--bg)}
.list label{display:flex;align-items:center;gap:8px;padding:4px 5px;border-radius:5px;
 font-size:12.5px;cursor:pointer}
.list label:hover{background:var(--panel2)}
.list label span.c{margin-left:auto;color:var(--dim);font-size:11px;
 font-family:""Cascadia Mono"",Consolas,monospace}
.list input{accent-color:var(--blue);flex:0 0 auto}
.side select,.side input[type=text]{width:100%;background:var(--bg);color:var(--txt);
 border:1px solid var(--line);border-radius:8px;padding:8px 10px;font-family:inherit;
 font-size:13px}
.charts{display:grid;grid-template-columns:repeat(auto-fit,minmax(340px,1fr));gap:14px}
.card{background:var(--panel);border:1px solid var(--line);border-radius:12px;padding:14px}
.bars{display:flex;flex-direction:column;gap:7px;margin-top:4px}
.bar{display:grid;grid-template-columns:170px 1fr 58px;align-items:center;gap:10px;
 font-size:12px}
.bar .nm{overflow:hidden;text-overflow:ellipsis;white-space:nowrap;color:var(--txt)}
.bar .tr{background:var(--bg);border-radius:6px;height:16px;overflow:hidden;
 border:1px solid var(--line)}
.bar .fl{height:100%;border-radius:5px;transition:width .25s ease}
.bar .vv{text-align:right;font-family:""Cascadia Mono"",Consolas,monospace;
 color:var(--dim);font-size:11.5px}
.tw{overflow:auto;max-height:520px;border:1px solid var(--line);border-radius:10px;
 background:var(--panel);margin-top:8px}
table{border-collapse:separate;border-spacing:0;width:100%;font-size:12.5px}
th,td{padding:9px 13px;text-align:left;border-bottom:1px solid var(--line);white-space:nowrap}
thead th{position:sticky;top:0;z-index:3;background:var(--panel2);color:var(--dim);
 font-size:11px;text-transform:uppercase;letter-spacing:.7px;font-weight:750;cursor:pointer}
thead th:hover{color:var(--txt)}
tbody tr:hover td{background:#262637}
tbody tr:last-child td{border-bottom:none}
td.n{color:var(--blue);font-family:""Cascadia Mono"",Consolas,monospace;font-size:12px}
td.warn{color:var(--yel);font-weight:700}
.matrix{overflow:auto;border:1px solid var(--line);border-radius:10px;background:var(--panel);padding:2px}
.matrix table{width:auto;min-width:100%}
.matrix th,.matrix td{text-align:center;border:1px solid var(--line);padding:9px 13px}
.matrix th.rowh{position:sticky;left:0;z-index:2;background:var(--panel2);text-align:left;
 font-weight:650;color:var(--txt);text-transform:none;font-size:12px;letter-spacing:0;
 max-width:330px;overflow:hidden;text-overflow:ellipsis;cursor:default}
.matrix th.rot{font-size:11px;color:var(--dim);max-width:165px;white-space:normal;
 word-break:break-word;line-height:1.35;cursor:default}
td.hot{background:#5c2436;color:#ffd9e2;font-weight:800}
td.cold{color:#5a5f77}td.diag{background:#54471d;color:var(--yel);font-weight:800}
td.off{color:#4a4f63}
.tabs{display:flex;gap:6px;margin:6px 0 0}
.tabs button{background:transparent;border:1px solid transparent;color:var(--dim);
 padding:9px 18px;border-radius:9px 9px 0 0;cursor:pointer;font-weight:650;
 font-size:13px;font-family:inherit}
.tabs button.on{background:var(--panel);border-color:var(--line);color:var(--blue)}
.xbtn{background:transparent;border:1px solid var(--line);color:var(--dim);
 border-radius:6px;padding:2px 9px;font-size:11px;cursor:pointer;font-weight:700;
 font-family:inherit}
.xbtn:hover{background:var(--red);color:#16161f;border-color:var(--red)}
td.act{white-space:nowrap}
td.act .okbtn{margin-right:5px}
.xyz{font-family:""Cascadia Mono"",Consolas,monospace;font-size:11.5px;color:var(--dim)}
.xyz.match{color:var(--yel)}
.okbtn{background:transparent;border:1px solid var(--line);color:var(--grn);
 border-radius:6px;padding:2px 10px;font-size:11px;cursor:pointer;font-weight:700;
 font-family:inherit}
.okbtn:hover{background:var(--grn);color:#16161f;border-color:var(--grn)}
.rule{display:flex;align-items:center;gap:6px;padding:4px 5px;font-size:11.5px;
 border-radius:5px}
.rule:hover{background:var(--panel2)}
.rule span{flex:1 1 auto;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.rule button{background:transparent;border:1px solid var(--line);color:var(--dim);
 border-radius:5px;padding:1px 7px;font-size:10.5px;cursor:pointer;font-family:inherit}
.rule button:hover{color:var(--txt)}
.chips{display:flex;flex-wrap:wrap;gap:6px;margin:2px 0 10px}
.fchip{background:var(--panel2);border:1px solid var(--line);border-radius:20px;
 padding:3px 10px;font-size:11px;color:var(--dim)}
.none{color:var(--dim);background:var(--panel);border:1px dashed var(--line);
 border-radius:10px;padding:16px;margin:8px 0}
.note{color:var(--dim);font-size:12px;margin:2px 0 8px}
footer{color:var(--dim);font-size:12px;margin-top:40px;padding-top:16px;border-top:1px solid var(--line)}
@media(max-width:980px){.layout{grid-template-columns:1fr}.side{position:static;max-height:none}}
/* the VORTEX header and footer, which the tool this replaces did not have */
.vhead{display:flex;align-items:center;justify-content:space-between;gap:16px;
 border-bottom:1px solid var(--line);padding-bottom:14px;margin-bottom:18px}
.vlogo{display:flex;align-items:center;gap:12px}
.vlogo img{width:36px;height:36px}
.vname{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--mv)}
.vsub{font-size:10px;color:var(--dim);letter-spacing:2px}
.vmeta{text-align:right;font-family:var(--fm);font-size:11px;color:var(--dim);line-height:1.8}
.vmeta b{color:var(--txt);font-weight:600}
.n,.xyz,.stat .v{font-family:var(--fm)}";

        // Script of the report; it reads the report data from the object D.
        private const string ReportScript = @"var MAXROWS = 3000;

/* ---------- approved (not-a-clash) rules ----------
   A rule is a category+family pair, order independent, e.g.
   ""Conduits|Conduit with Fittings <-> Generic Models|Encasement"".
   Approving one hides EVERY pair of that kind from the whole report. */
var APPROVED = {};
try {
  var st = localStorage.getItem('svf_approved_rules');
  if (st) APPROVED = JSON.parse(st);
} catch (e) {}
(D.approved || []).forEach(function(k) { APPROVED[k] = true; });   // rules from the run

/* ---------- clashes dismissed one at a time ----------
   The family-pair rule above is the blunt instrument: ""pipes never clash with duct
   insulation, stop telling me"". This is the other half, which was missing - one row that
   has been looked at and judged, gone, and the totals, the charts and the matrix down by
   one. Keyed by the two models and the two element ids, so it survives a re-run of the
   same models and means nothing for different ones. */
var DROPPED = {};
try {
  var dj = localStorage.getItem('vortex_clash_ignored');
  if (dj) DROPPED = JSON.parse(dj);
} catch (e) {}

function dropKey(r) { return r[0] + '|' + r[1] + '|' + r[2] + '|' + r[3]; }
function isDropped(r) { return !!DROPPED[dropKey(r)]; }
function saveDrops() {
  try { localStorage.setItem('vortex_clash_ignored', JSON.stringify(DROPPED)); } catch (e) {}
  renderDrops();
}
function dropClash(k) { DROPPED[k] = true; saveDrops(); render(); }
function keepClashBack(k) { delete DROPPED[k]; saveDrops(); render(); }
function clearDrops() { DROPPED = {}; saveDrops(); render(); }
function exportDrops() {
  var blob = new Blob([JSON.stringify(Object.keys(DROPPED), null, 2)],
                      {type: 'application/json'});
  var a = document.createElement('a');
  a.href = URL.createObjectURL(blob);
  a.download = 'ignored_clashes.json';
  a.click();
}
function renderDrops() {
  var box = document.getElementById('dropBox');
  if (!box) return;
  var keys = Object.keys(DROPPED);
  document.getElementById('dropCount').textContent = keys.length;
  box.innerHTML = keys.length ? keys.map(function(k) {
    var p = k.split('|');
    return '<div class=""rule""><span title=""' + esc(k) + '"">' + esc(p[2]) + ' &harr; ' +
      esc(p[3]) + '</span><button onclick=""keepClashBack(\'' + jsArg(k) +
      '\')"">undo</button></div>';
  }).join('') : '<div class=""note"">Nothing ignored. Press &times; on a clash row to drop '
    + 'that one pair; every number below drops with it.</div>';
}

function ruleKey(r) {
  var a = (r[4] || '?') + '|' + (r[6] || '?');
  var b = (r[5] || '?') + '|' + (r[7] || '?');
  return a <= b ? a + ' <-> ' + b : b + ' <-> ' + a;
}
function ruleLabel(k) { return k.replace(/\|/g, ' / '); }
function isApproved(r) { return !!APPROVED[ruleKey(r)]; }
function saveRules() {
  try { localStorage.setItem('svf_approved_rules', JSON.stringify(APPROVED)); } catch (e) {}
  renderRules();
}
function approveRule(k) { APPROVED[k] = true; saveRules(); render(); }
function unapproveRule(k) { delete APPROVED[k]; saveRules(); render(); }
function clearRules() { APPROVED = {}; saveRules(); render(); }
function exportRules() {
  var blob = new Blob([JSON.stringify(Object.keys(APPROVED), null, 2)],
                      {type: 'application/json'});
  var a = document.createElement('a');
  a.href = URL.createObjectURL(blob);
  a.download = 'approved_clash_rules.json';
  a.click();
}
function renderRules() {
  var box = document.getElementById('ruleBox');
  if (!box) return;
  var keys = Object.keys(APPROVED);
  document.getElementById('ruleCount').textContent = keys.length;
  box.innerHTML = keys.length ? keys.map(function(k) {
    return '<div class=""rule""><span>' + esc(ruleLabel(k)) + '</span>' +
      '<button onclick=""unapproveRule(\'' + jsArg(k) + '\')"">undo</button></div>';
  }).join('') : '<div class=""note"">No approved rules yet. Press OK on any clash row '
    + 'to mark that family-pair as acceptable.</div>';
}
(function adapt(){
  var g = D.groups || {}, gk = Object.keys(g);
  if(!D.ranDups){
    ['tabD','tabX'].forEach(function(i){ var e=document.getElementById(i); if(e) e.style.display='none'; });
    var c=document.getElementById('chDupFam');
    if(c) c.parentElement.style.display='none';
    var s=document.getElementById('sD'); if(s) s.parentElement.style.display='none';
  }
  if(!D.ranClash){
    ['tabC','tabO'].forEach(function(i){ var e=document.getElementById(i); if(e) e.style.display='none'; });
    ['chCat','chFam','chPair'].forEach(function(i){
      var c=document.getElementById(i); if(c) c.parentElement.style.display='none'; });
    var s=document.getElementById('sC'); if(s) s.parentElement.style.display='none';
    var o=document.getElementById('sO'); if(o) o.parentElement.style.display='none';
    ['mxH','mxN','mx'].forEach(function(i){
      var e=document.getElementById(i); if(e) e.style.display='none'; });
    var sc=document.getElementById('scope'); if(sc) sc.parentElement.style.display='none';
  }
  var note = document.getElementById('modeNote');
  var txt = D.ranDups && D.ranClash ? 'Duplicates + clashes'
          : (D.ranDups ? 'Duplicates only' : 'Clashes only');
  if(gk.length){
    var A=gk.filter(function(k){return g[k]==='A';}), B=gk.filter(function(k){return g[k]==='B';});
    txt += '  \u2014  Group mode: A (' + A.length + ') vs B (' + B.length +
           ') only, nothing checked inside a group';
  }
  if(note) note.textContent = txt;
})();
var off = {model:{}, cat:{}, fam:{}};   // unticked = true

function uniq(list){ var s={}; list.forEach(function(v){ if(v!=='') s[v]=1; });
  return Object.keys(s).sort(); }
var CATS = uniq([].concat(D.clashes.map(function(r){return r[4];}),
                         D.clashes.map(function(r){return r[5];}),
                         D.dups.map(function(r){return r[5];})));
var FAMS = uniq([].concat(D.clashes.map(function(r){return r[6];}),
                         D.clashes.map(function(r){return r[7];}),
                         D.dups.map(function(r){return r[3];})));

function on(kind,v){ return !off[kind][v]; }

function keepClash(r){
  if(isApproved(r)) return false;                 // approved as ""not a clash""
  if(isDropped(r)) return false;                  // this one pair, judged and dropped
  if(!on('model',r[0]) || !on('model',r[1])) return false;
  var sc = (document.getElementById('scope')||{}).value || 'and';
  var aOK = on('cat',r[4]) && on('fam',r[6]);
  var bOK = on('cat',r[5]) && on('fam',r[7]);
  if(sc==='a') return aOK;
  if(sc==='b') return bOK;
  if(sc==='and') return aOK && bOK;
  return aOK || bOK;
}
function keepDup(r){
  return on('model',r[0]) && on('cat',r[5]) && on('fam',r[3]);
}

function bars(el, counts, color){
  var arr = Object.keys(counts).map(function(k){return [k,counts[k]];})
              .sort(function(a,b){return b[1]-a[1];}).slice(0,12);
  var max = arr.length ? arr[0][1] : 1;
  if(!arr.length){ el.innerHTML='<div class=""note"">Nothing to show.</div>'; return; }
  el.innerHTML = arr.map(function(p){
    var w = Math.max(2, Math.round(p[1]/max*100));
    return '<div class=""bar""><div class=""nm"" title=""'+esc(p[0])+'"">'+esc(p[0]||'(none)')+
      '</div><div class=""tr""><div class=""fl"" style=""width:'+w+'%;background:'+color+'""></div></div>'+
      '<div class=""vv"">'+p[1].toLocaleString()+'</div></div>';
  }).join('');
}
function esc(s){ return String(s).replace(/&/g,'&amp;').replace(/</g,'&lt;').replace(/>/g,'&gt;').replace(/""/g,'&quot;'); }
// A value as the body of a single-quoted JS string inside a double-quoted HTML attribute.
function jsArg(s){
  return esc(String(s).replace(/\\/g,'\\\\').replace(/'/g,""\\'"")
    .replace(/\n/g,'\\n').replace(/\r/g,'\\r'));
}

function render(){
  var C = D.clashes.filter(keepClash);
  var U = D.dups.filter(keepDup);
  document.getElementById('sC').textContent = C.length.toLocaleString();
  document.getElementById('sD').textContent = U.length.toLocaleString();
  document.getElementById('sM').textContent = D.models.filter(function(m){return on('model',m);}).length;
  document.getElementById('sO').textContent = D.oversized.length.toLocaleString();
  var hid = D.clashes.filter(function(r){ return isApproved(r) || isDropped(r); }).length;
  var sA = document.getElementById('sA');
  if (sA) sA.textContent = hid.toLocaleString();

  var cc={}, cf={}, df={}, cp={};
  C.forEach(function(r){
    [r[4],r[5]].forEach(function(c){ if(c) cc[c]=(cc[c]||0)+1; });
    [r[6],r[7]].forEach(function(f){ if(f) cf[f]=(cf[f]||0)+1; });
    var k = r[8] ? r[0]+'  (self)' : r[0]+'  x  '+r[1];
    cp[k]=(cp[k]||0)+1;
  });
  U.forEach(function(r){ if(r[3]) df[r[3]]=(df[r[3]]||0)+1; });
  bars(document.getElementById('chCat'), cc, 'var(--red)');
  bars(document.getElementById('chFam'), cf, 'var(--blue)');
  bars(document.getElementById('chDupFam'), df, 'var(--mv)');
  bars(document.getElementById('chPair'), cp, 'var(--yel)');

  // matrix
  var ms = D.models.filter(function(m){return on('model',m);});
  var cnt={};
  C.forEach(function(r){ var k=r[0]+'\u0000'+r[1]; cnt[k]=(cnt[k]||0)+1; });
  var h='<table><thead><tr><th class=""rowh""></th>';
  ms.forEach(function(m){ h+='<th class=""rot"">'+esc(m)+'</th>'; });
  h+='</tr></thead><tbody>';
  ms.forEach(function(a){
    h+='<tr><th class=""rowh"" title=""'+esc(a)+'"">'+esc(a)+'</th>';
    ms.forEach(function(b){
      var v=(cnt[a+'\u0000'+b]||0)+(a===b?0:(cnt[b+'\u0000'+a]||0));
      var cls, txt;
      if(a===b){ cls = D.ranSelf?'diag':'off'; txt = D.ranSelf?(v?v.toLocaleString():'&middot;'):'&ndash;'; }
      else { cls = v?'hot':'cold'; txt = v?v.toLocaleString():'&middot;'; }
      h+='<td class=""'+cls+'"">'+txt+'</td>';
    });
    h+='</tr>';
  });
  document.getElementById('mx').innerHTML = h+'</tbody></table>';

  fill('tC', C.slice(0,MAXROWS), function(r){
    return '<td>'+esc(r[0])+'</td><td>'+esc(r[1])+'</td>'+
      '<td class=""n"">'+esc(r[2])+'</td><td>'+esc(r[4])+'</td><td>'+esc(r[6])+'</td><td>'+esc(r[9])+'</td>'+
      '<td class=""n"">'+esc(r[3])+'</td><td>'+esc(r[5])+'</td><td>'+esc(r[7])+'</td><td>'+esc(r[10])+'</td>'+
      '<td class=""vv"">'+esc(r[11])+'</td>'; });
  document.getElementById('capC').textContent =
    C.length>MAXROWS ? 'Showing first '+MAXROWS.toLocaleString()+' of '+C.length.toLocaleString() : '';
  fill('tD', U.slice(0,MAXROWS), function(r){
    var same = (r[6] && r[6]===r[7]);
    return '<td>'+esc(r[0])+'</td><td class=""n"">'+esc(r[1])+'</td><td class=""n"">'+esc(r[2])+
      '</td><td>'+esc(r[3])+'</td><td>'+esc(r[4])+'</td><td>'+esc(r[5])+
      '</td><td class=""xyz'+(same?' match':'')+'"">'+esc(r[6]||'')+
      '</td><td class=""xyz'+(same?' match':'')+'"">'+esc(r[7]||'')+'</td>'; });
  document.getElementById('capD').textContent =
    U.length>MAXROWS ? 'Showing first '+MAXROWS.toLocaleString()+' of '+U.length.toLocaleString() : '';
  // --- duplicates across models, grouped by model pair ---
  var X = (D.xdups||[]).filter(function(r){
    return on('model',r[0]) && on('model',r[1]) && on('cat',r[6]) && on('fam',r[4]); });
  var byPair = {};
  X.forEach(function(r){ var k=r[0]+'\u0000'+r[1]; (byPair[k]=byPair[k]||[]).push(r); });
  var xb = document.getElementById('xdupBox');
  if(xb){
    var keys = Object.keys(byPair).sort(function(a,b){ return byPair[b].length-byPair[a].length; });
    xb.innerHTML = keys.length ? keys.map(function(k){
      var p=k.split('\u0000'), rows=byPair[k];
      var byFam={}; rows.forEach(function(r){ byFam[r[4]||'(none)']=(byFam[r[4]||'(none)']||0)+1; });
      var chips = Object.keys(byFam).sort(function(a,b){return byFam[b]-byFam[a];})
        .slice(0,6).map(function(f){ return '<span class=""fchip"">'+esc(f)+' &middot; '+byFam[f]+'</span>'; }).join('');
      return '<details class=""panel"" open><summary><span class=""ptitle"">'+
        esc(p[0])+'  &harr;  '+esc(p[1])+'</span><span class=""chip pd"">'+
        rows.length.toLocaleString()+' duplicated</span></summary><div class=""pbody"">'+
        '<div class=""chips"">'+chips+'</div><div class=""tw""><table><thead><tr>'+
        '<th>Element in '+esc(p[0])+'</th><th>XYZ (m)</th>'+
        '<th>Element in '+esc(p[1])+'</th><th>XYZ (m)</th>'+
        '<th>Family</th><th>Type</th><th>Category</th></tr></thead><tbody>'+
        rows.slice(0,MAXROWS).map(function(r){
          var xa=r[7]||'', xb=r[8]||'', same=(xa && xa===xb);
          return '<tr><td class=""n"">'+esc(r[2])+'</td><td class=""xyz'+(same?' match':'')+'"">'+
            esc(xa)+'</td><td class=""n"">'+esc(r[3])+'</td><td class=""xyz'+(same?' match':'')+'"">'+
            esc(xb)+'</td><td>'+esc(r[4])+'</td><td>'+esc(r[5])+'</td><td>'+esc(r[6])+'</td></tr>';
        }).join('')+'</tbody></table></div>'+
        (rows.length>MAXROWS?'<div class=""note"">Showing first '+MAXROWS+' of '+rows.length+'</div>':'')+
        '</div></details>';
    }).join('') : '<div class=""none"">No duplicates found across models.</div>';
  }
  var sx=document.getElementById('sX'); if(sx) sx.textContent = X.length.toLocaleString();

  // --- clashes grouped by model pair ---
  var cb = document.getElementById('clashBox');
  if(cb){
    var g2={};
    C.forEach(function(r){ var k=(r[8]? r[0]+'\u0000'+r[0] : r[0]+'\u0000'+r[1]);
                           (g2[k]=g2[k]||[]).push(r); });
    var ks=Object.keys(g2).sort(function(a,b){return g2[b].length-g2[a].length;});
    cb.innerHTML = ks.length ? ks.map(function(k){
      var p=k.split('\u0000'), rows=g2[k], self=(p[0]===p[1]);
      var byCat={}; rows.forEach(function(r){
        [r[4],r[5]].forEach(function(c){ if(c) byCat[c]=(byCat[c]||0)+1; }); });
      var chips=Object.keys(byCat).sort(function(a,b){return byCat[b]-byCat[a];})
        .slice(0,6).map(function(c){return '<span class=""fchip"">'+esc(c)+' &middot; '+byCat[c]+'</span>';}).join('');
      return '<details class=""panel""><summary><span class=""ptitle"">'+
        (self? esc(p[0])+'  (inside this model)' : esc(p[0])+'  &harr;  '+esc(p[1]))+
        '</span><span class=""chip pc"">'+rows.length.toLocaleString()+' clashes</span></summary>'+
        '<div class=""pbody""><div class=""chips"">'+chips+'</div><div class=""tw""><table><thead><tr>'+
        '<th>Element id ('+esc(p[0])+')</th><th>Category</th><th>Family</th><th>Type</th>'+
        '<th>Element id ('+esc(p[1])+')</th><th>Category</th><th>Family</th><th>Type</th>'+
        '<th>Overlap</th><th>Judge</th>'+
        '</tr></thead><tbody>'+
        rows.slice(0,MAXROWS).map(function(r){
          var k=ruleKey(r), dk=dropKey(r);
          return '<tr><td class=""n"">'+esc(r[2])+'</td><td>'+esc(r[4])+'</td><td>'+esc(r[6])+
            '</td><td>'+esc(r[9])+
            '</td><td class=""n"">'+esc(r[3])+'</td><td>'+esc(r[5])+'</td><td>'+esc(r[7])+
            '</td><td>'+esc(r[10])+
            '</td><td class=""vv"">'+esc(r[11])+
            '</td><td class=""act""><button class=""okbtn"" title=""Approve every '+esc(ruleLabel(k))+
            ' pair as acceptable"" onclick=""approveRule(\''+jsArg(k)+
            '\')"">OK</button><button class=""xbtn"" title=""Ignore just this pair"" '+
            'onclick=""dropClash(\''+jsArg(dk)+'\')"">&times;</button></td></tr>';
        }).join('')+'</tbody></table></div>'+
        (rows.length>MAXROWS?'<div class=""note"">Showing first '+MAXROWS+' of '+rows.length+'</div>':'')+
        '</div></details>';
    }).join('') : '<div class=""none"">No clashes found.</div>';
  }

  fill('tO', D.oversized, function(r){
    return '<td class=""n"">'+esc(r[0])+'</td><td>'+esc(r[1])+'</td><td>'+esc(r[2])+
      '</td><td>'+esc(r[3])+'</td><td class=""warn"">'+r[4]+'%</td>'; });
  counts(C,U);
}
function fill(id, rows, fn){
  var b=document.querySelector('#'+id+' tbody');
  b.innerHTML = rows.length ? rows.map(function(r){return '<tr>'+fn(r)+'</tr>';}).join('')
    : '<tr><td colspan=""9"" style=""color:var(--dim)"">Nothing matches the current filters.</td></tr>';
}
function counts(C,U){
  var cc={}, ff={}, mm={};
  C.forEach(function(r){ cc[r[4]]=(cc[r[4]]||0)+1; cc[r[5]]=(cc[r[5]]||0)+1;
                         ff[r[6]]=(ff[r[6]]||0)+1; ff[r[7]]=(ff[r[7]]||0)+1;
                         mm[r[0]]=(mm[r[0]]||0)+1; if(r[1]!==r[0]) mm[r[1]]=(mm[r[1]]||0)+1; });
  U.forEach(function(r){ cc[r[5]]=(cc[r[5]]||0)+1; ff[r[3]]=(ff[r[3]]||0)+1;
                         mm[r[0]]=(mm[r[0]]||0)+1; });
  document.querySelectorAll('#fCat label span.c').forEach(function(s){
    s.textContent = (cc[s.dataset.v]||0).toLocaleString(); });
  document.querySelectorAll('#fFam label span.c').forEach(function(s){
    s.textContent = (ff[s.dataset.v]||0).toLocaleString(); });
  document.querySelectorAll('#fModel label span.c').forEach(function(s){
    s.textContent = (mm[s.dataset.v]||0).toLocaleString(); });
}
function build(id, kind, items){
  document.getElementById(id).innerHTML = items.map(function(v){
    return '<label><input type=""checkbox"" checked data-k=""'+kind+'"" data-v=""'+esc(v)+'"">'+
      '<span>'+esc(v||'(none)')+'</span><span class=""c"" data-v=""'+esc(v)+'"">0</span></label>';
  }).join('');
}
build('fModel','model',D.models); build('fCat','cat',CATS); build('fFam','fam',FAMS);

document.addEventListener('change', function(e){
  var t=e.target;
  if(t.dataset && t.dataset.k){ off[t.dataset.k][t.dataset.v] = !t.checked; render(); }
  if(t.id==='scope') render();
});
document.querySelectorAll('.mini[data-all]').forEach(function(btn){
  btn.addEventListener('click', function(){
    var k=btn.dataset.all, box=document.getElementById(k==='model'?'fModel':k==='cat'?'fCat':'fFam');
    var vis=[].slice.call(box.querySelectorAll('input')).filter(function(i){
      return i.parentElement.style.display!=='none'; });
    var anyOn = vis.some(function(i){return i.checked;});
    vis.forEach(function(i){ i.checked = !anyOn; off[k][i.dataset.v] = anyOn; });
    render();
  });
});
function search(inputId, boxId){
  document.getElementById(inputId).addEventListener('input', function(){
    var q=this.value.toLowerCase();
    document.querySelectorAll('#'+boxId+' label').forEach(function(l){
      l.style.display = l.innerText.toLowerCase().indexOf(q)!==-1 ? '' : 'none'; });
  });
}
search('qCat','fCat'); search('qFam','fFam');
document.getElementById('reset').addEventListener('click', function(){
  off={model:{},cat:{},fam:{}};
  document.querySelectorAll('.list input').forEach(function(i){ i.checked=true; });
  document.getElementById('scope').value='and';
  render();
});
function showTab(w){
  ['c','d','x','o'].forEach(function(x){
    document.getElementById('pane'+x.toUpperCase()).style.display = (x===w)?'':'none';
    document.getElementById('tab'+x.toUpperCase()).className = (x===w)?'on':'';
  });
}
document.querySelectorAll('thead th[data-s]').forEach(function(th){
  th.addEventListener('click', function(){
    var tb=th.closest('table').querySelector('tbody'), i=+th.dataset.s;
    var rows=[].slice.call(tb.rows);
    var dir = th._d = !th._d;
    rows.sort(function(x,y){
      var a=x.cells[i]?x.cells[i].innerText:'', b=y.cells[i]?y.cells[i].innerText:'';
      var na=parseFloat(a.replace(/,/g,'')), nb=parseFloat(b.replace(/,/g,''));
      if(!isNaN(na)&&!isNaN(nb)) return dir?na-nb:nb-na;
      return dir?a.localeCompare(b):b.localeCompare(a);
    });
    rows.forEach(function(r){ tb.appendChild(r); });
  });
});
if(!D.ranClash) showTab('d');
renderRules();
renderDrops();
render();";

        // The fixed body markup of the report.
        private const string ReportBody = @"<div class=""stats"">
 <div class=""stat""><div class=""v c"" id=""sC"">0</div><div class=""k"">Clash pairs shown</div></div>
 <div class=""stat""><div class=""v d"" id=""sD"">0</div><div class=""k"">Duplicates in-model</div></div>
 <div class=""stat""><div class=""v d"" id=""sX"">0</div><div class=""k"">Duplicates across models</div></div>
 <div class=""stat""><div class=""v m"" id=""sM"">0</div><div class=""k"">Models</div></div>
 <div class=""stat""><div class=""v o"" id=""sO"">0</div><div class=""k"">Oversized excluded</div></div>
 <div class=""stat""><div class=""v g"" id=""sA"">0</div><div class=""k"">Hidden by approved rules</div></div>
</div>

<div class=""layout"">
 <aside class=""side"">
  <div class=""fgroup"">
   <div class=""hd""><b>Scope</b></div>
   <select id=""scope"">
     <option value=""and"">Hide the pair if EITHER side is unticked (strict)</option>
     <option value=""both"">Keep the pair if EITHER side is still ticked (loose)</option>
     <option value=""a"">Judge by side A only</option>
     <option value=""b"">Judge by side B only</option>
   </select>
   <div class=""note"" style=""margin-top:6px"">Strict = unticking a category or family
     removes it from everywhere: matrix, tables, charts and counts.</div>
  </div>
  <div class=""fgroup"">
   <div class=""hd""><b>Models</b><button class=""mini"" data-all=""model"">toggle</button></div>
   <div class=""list"" id=""fModel""></div>
  </div>
  <div class=""fgroup"">
   <div class=""hd""><b>Categories</b><button class=""mini"" data-all=""cat"">toggle</button></div>
   <input type=""text"" id=""qCat"" placeholder=""search categories..."" style=""margin-bottom:6px"">
   <div class=""list"" id=""fCat""></div>
  </div>
  <div class=""fgroup"">
   <div class=""hd""><b>Families</b><button class=""mini"" data-all=""fam"">toggle</button></div>
   <input type=""text"" id=""qFam"" placeholder=""search families..."" style=""margin-bottom:6px"">
   <div class=""list"" id=""fFam""></div>
  </div>
  <div class=""fgroup"">
   <div class=""hd""><b>Approved (not a clash) <span id=""ruleCount"">0</span></b>
     <button class=""mini"" onclick=""exportRules()"">export</button></div>
   <div class=""list"" id=""ruleBox""></div>
   <button class=""mini"" onclick=""clearRules()"" style=""width:100%;margin-top:6px;padding:6px"">
     Clear approved rules</button>
  </div>
  <div class=""fgroup"">
   <div class=""hd""><b>Ignored clashes <span id=""dropCount"">0</span></b>
     <button class=""mini"" onclick=""exportDrops()"">export</button></div>
   <div class=""list"" id=""dropBox""></div>
   <button class=""mini"" onclick=""clearDrops()"" style=""width:100%;margin-top:6px;padding:6px"">
     Bring them all back</button>
  </div>
  <button class=""mini"" id=""reset"" style=""width:100%;padding:8px"">Reset all filters</button>
 </aside>

 <main>
  <h2 style=""margin-top:0"">Charts</h2>
  <div class=""charts"">
   <div class=""card""><h3>Clashes by category</h3><div class=""bars"" id=""chCat""></div></div>
   <div class=""card""><h3>Clashes by family</h3><div class=""bars"" id=""chFam""></div></div>
   <div class=""card""><h3>Duplicates by family</h3><div class=""bars"" id=""chDupFam""></div></div>
   <div class=""card""><h3>Clashes by model pair</h3><div class=""bars"" id=""chPair""></div></div>
  </div>

  <h2 id=""mxH"">Clash matrix</h2>
  <p class=""note"" id=""mxN"">Live - reflects the filters. Diagonal = model against itself.</p>
  <div class=""matrix"" id=""mx""></div>

  <h2>Details</h2>
  <div class=""tabs"">
    <button id=""tabC"" class=""on"" onclick=""showTab('c')"">Clashes</button>
    <button id=""tabD"" onclick=""showTab('d')"">Duplicates (within a model)</button>
    <button id=""tabX"" onclick=""showTab('x')"">Duplicates across models</button>
    <button id=""tabO"" onclick=""showTab('o')"">Oversized</button>
  </div>
  <div id=""paneC"">
    <p class=""note"">Grouped by the models involved - open a group to see the element pairs.</p>
    <div id=""clashBox""></div>
    <details class=""panel"" style=""margin-top:10px""><summary><span class=""ptitle"">Flat list of all clash pairs</span></summary><div class=""pbody"">
    <div class=""tw""><table id=""tC""><thead><tr>
    <th data-s=""0"">Model A</th><th data-s=""1"">Model B</th>
    <th data-s=""2"">Element id A</th><th data-s=""3"">Category A</th><th data-s=""4"">Family A</th><th data-s=""5"">Type A</th>
    <th data-s=""6"">Element id B</th><th data-s=""7"">Category B</th><th data-s=""8"">Family B</th><th data-s=""9"">Type B</th>
    <th data-s=""10"">Overlap</th>
    </tr></thead><tbody></tbody></table></div><div class=""note"" id=""capC""></div>
    </div></details></div>
  <div id=""paneX"" style=""display:none"">
    <p class=""note"">Elements that exist in two models at the same place with the same shape,
       grouped by the pair of models they came from.
       <b>XYZ is the element centre in metres</b> - highlighted when both sides report the
       same point. Compare one against Navisworks: if the two coordinates are identical here
       but the elements sit apart in Navis, the models' placement is not being read correctly.</p>
    <div id=""xdupBox""></div></div>
  <div id=""paneD"" style=""display:none""><div class=""tw""><table id=""tD""><thead><tr>
    <th data-s=""0"">Model</th><th data-s=""1"">Keeper</th><th data-s=""2"">Duplicate</th>
    <th data-s=""3"">Family</th><th data-s=""4"">Type</th><th data-s=""5"">Category</th>
    <th data-s=""6"">Keeper XYZ (m)</th><th data-s=""7"">Duplicate XYZ (m)</th>
    </tr></thead><tbody></tbody></table></div><div class=""note"" id=""capD""></div></div>
  <div id=""paneO"" style=""display:none""><div class=""tw""><table id=""tO""><thead><tr>
    <th>Element</th><th>Model</th><th>Category</th><th>Family</th><th>Bbox vs model</th>
    </tr></thead><tbody></tbody></table></div>
    <div class=""note"">Excluded from clash: bounding box spans a large share of the model.</div></div>
 </main>
</div>";

        // One CSV line; a field holding a comma or a quote is quoted.
        private static string CsvLine(params string[] cells)
        {
            // Joins the cells with the GetString194 separator and ends the result with the kvp()
            // terminator, so each call yields one complete line. A cell is wrapped in GetString197
            // on both sides only when it contains ',' or '"'. Inside a wrapped cell, every
            // GetString197 occurrence is first replaced by GetString198. For the cells "a,b" and
            // "c", only the first is wrapped. An empty cells array gives just the terminator. A
            // null array or a null cell throws, since Select and Contains are called on them
            // directly.
            return string.Join(
                StringDecoder.GetString194(),
                cells.Select(c => c.Contains(',') || c.Contains('"')
                    ? StringDecoder.GetString197() + c.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197()
                    : c)) + StringDecoder.kvp();
        }

        // Quoted string literal with quotes, backslashes, control characters and <, >, & escaped.
        private static string QuoteString(string s)
        {
            // The builder starts with the opening delimiter. The return below appends the closing
            // '"', so the two ends always match whatever the loop does in between.
            var sb = new StringBuilder(StringDecoder.GetString197());
            // A null input falls back to GetString18 instead of throwing, so the method always
            // returns a delimited literal. The loop walks UTF-16 code units, so a character
            // outside the basic plane arrives as two surrogates. Both surrogates are above 0x20
            // and are copied unchanged by the default branch.
            foreach (var ch in s ?? StringDecoder.GetString18())
            {
                // Named cases are matched before default, so '\n', '\r' and '\t' get their own
                // replacements and never reach the numeric branch for characters below 0x20.
                switch (ch)
                {
                    // A raw '"' would end the literal early, because '"' is the closing delimiter
                    // appended after the loop.
                    case '"': sb.Append(StringDecoder.ort()); break;
                    // The backslash gets its own replacement so that, in a backslash-escaped
                    // literal, an input backslash cannot pair with the next character. For
                    // example, the input characters '\' and 'n' must stay two characters and not
                    // read back as a newline.
                    case '\\': sb.Append(StringDecoder.oru()); break;
                    // A raw line feed would break the literal across lines, so it is replaced
                    // rather than copied.
                    case '\n': sb.Append(StringDecoder.orv()); break;
                    // A carriage return is handled like the line feed above, so text with Windows
                    // line endings gets both characters replaced.
                    case '\r': sb.Append(StringDecoder.orw()); break;
                    // Tab is below 0x20 but has its own case, so it takes the ort–osa style named
                    // replacement and not the numeric form used in the default branch.
                    case '\t': sb.Append(StringDecoder.orx()); break;
                    // The replacement for '<' keeps the output free of raw markup characters, so a
                    // value like a closing script tag cannot end an enclosing HTML script block
                    // when the literal is placed inside a page.
                    case '<': sb.Append(StringDecoder.ory()); break;
                    // Replaced for the same reason as '<', so the literal holds no raw '>' that an
                    // HTML parser could read as part of a tag.
                    case '>': sb.Append(StringDecoder.orz()); break;
                    // Replaced so that no raw '&' remains that an HTML parser could read as the
                    // start of a character reference.
                    case '&': sb.Append(StringDecoder.osa()); break;
                    default:
                        // Every character not listed above arrives here. Characters below 0x20 are
                        // written as osb() followed by their code formatted with the osc() format
                        // string. For example, character 0x1B has the int value 27, which is
                        // formatted by osc() after the osb() prefix. Characters at or above 0x20,
                        // including non-ASCII letters, are appended unchanged.
                        if (ch < 0x20) sb.Append(StringDecoder.osb() + ((int)ch).ToString(StringDecoder.osc())); else sb.Append(ch);
                        break;
                }
            }
            // This closes the literal opened above, when the builder was created.
            return sb.Append('"').ToString();
        }
        /// <summary>
        /// Formats with the kii() format string under the invariant culture, so the decimal
        /// separator is always '.' and the output does not change with the machine's regional
        /// settings. Under a culture such as de-DE, a plain ToString() of 1.5 would give "1,5". A
        /// fixed kkb() suffix is appended after the number.
        /// </summary>
        private static string FormatDouble(double a) => a.ToString(StringDecoder.kii(), System.Globalization.CultureInfo.InvariantCulture) + StringDecoder.kkb();

        /// <summary>
        /// Delegates HTML encoding to ValueFormatter.EncodeHtml, so how null and each character are
        /// treated is decided there, not in this class.
        /// </summary>
        private static string HtmlEncode(string s) => ValueFormatter.EncodeHtml(s);
        /// <summary>
        /// Formats with the GetString64 format string under the invariant culture, so digits and
        /// any group separators are the same on every machine. This differs from the script's
        /// toLocaleString calls, which follow the browser's locale.
        /// </summary>
        private static string FormatInt(int a) => a.ToString(StringDecoder.GetString64(), System.Globalization.CultureInfo.InvariantCulture);
    }
}
