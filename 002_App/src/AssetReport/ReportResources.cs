/*
 * Holds the stylesheet and browser script for a single self-contained asset review page, along
 * with small helpers for HTML-encoding text, formatting integers and serialising JSON. The script
 * reads one JSON object from the element with id asset-data and groups its assets by category and
 * by family-type label. On every click, tab change, model switch or debounced search, it redraws
 * the whole of #main from one shared state object. Completeness and gap counts treat a value as
 * real only when it is neither blank nor one of a fixed set of placeholder words. Figures such as
 * a percentage filled therefore count answers, not just non-empty fields.
 */
using System.Globalization;
using System.Text.Json;
using Reporting;
using Resources;

namespace AssetReport;

/// <summary>
/// Styles and script for the self-contained asset review page. The data is embedded in the
/// page as JSON and everything else is drawn in the browser.
/// </summary>
public static class ReportResources
{
    /// <summary>
    /// A dark theme driven by custom properties on :root; every colour below reads them. The print
    /// block only has to redefine those variables to turn the page light. It also hides the
    /// watermark, actions, lightbox, footer and tab bar, and keeps each card from splitting across
    /// pages. Collapsing works because the .closed class on a card hides its .card-b and rotates
    /// the caret. The lightbox stays hidden until the script adds .on. In this verbatim literal,
    /// each doubled quote becomes a single quote in the emitted CSS.
    /// </summary>
    private const string Css = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--surface3:#1a2338;--border:#1e2d4a;--border2:#2a3f66;
--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;
--accent-soft:rgba(0,212,170,.12);--accent-line:rgba(0,212,170,.38);
--text:#e2eaf4;--muted:#7c90ad;--muted2:#53668a;--tile:#e9edf2;--gl:rgba(0,212,170,0.04);
--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace;color-scheme:dark}
*{box-sizing:border-box;margin:0;padding:0}
html,body{background:var(--bg);color:var(--text)}
body{font-family:var(--fh);font-size:14px;line-height:1.45;
background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}
button,input{font:inherit;color:var(--text)}
.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.05}
.page{position:relative;z-index:1}
header{position:sticky;top:0;z-index:60;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);
border-bottom:1px solid var(--border);padding:0 20px;min-height:64px;display:flex;align-items:center;gap:16px;flex-wrap:wrap}
.logo{display:flex;align-items:center;gap:12px;min-width:0}
.logo img{width:34px;height:34px;flex:none}
.logo-text{font-size:19px;font-weight:700;letter-spacing:3px;color:var(--accent);white-space:nowrap}
.logo-sub{font-size:10px;color:var(--muted2);letter-spacing:2px;white-space:nowrap}
.badge-type{padding:4px 12px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:1.5px;
background:var(--accent-soft);border:1px solid var(--accent-line);color:var(--accent);text-transform:uppercase;
max-width:420px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.header-date{font-family:var(--fm);font-size:11px;color:var(--muted2);white-space:nowrap}
.actions{margin-left:auto;display:flex;align-items:center;gap:8px;flex-wrap:wrap}
.btn{border:1px solid var(--border2);background:var(--surface);border-radius:6px;padding:6px 13px;font-size:12px;
font-weight:600;letter-spacing:.06em;text-transform:uppercase;cursor:pointer;white-space:nowrap}
.btn:hover{border-color:var(--accent-line);color:var(--accent)}
.btn.primary{background:var(--accent-soft);border-color:var(--accent-line);color:var(--accent)}
.search{border:1px solid var(--border2);background:var(--bg);border-radius:6px;padding:6px 11px;font-size:13px;outline:none;min-width:230px}
.search:focus{border-color:var(--accent-line)}
.wrap{max-width:1500px;margin:0 auto;padding:24px 26px 60px}
.kpis{display:flex;gap:10px;flex-wrap:wrap;margin-bottom:20px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:9px;padding:12px 16px;min-width:132px;flex:1}
.kpi .v{font-family:var(--fm);font-size:23px;font-weight:600;line-height:1}
.kpi .l{font-size:10px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.kpi.bad .v{color:var(--danger)}.kpi.warn .v{color:var(--warn)}.kpi.good .v{color:var(--pass)}
.note{border-radius:9px;padding:13px 17px;font-size:13px;line-height:1.6;margin-bottom:18px;
background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);color:var(--muted)}
.note b{color:var(--text)}.note.bad{border-left-color:var(--danger);color:var(--text)}
.note.warn{border-left-color:var(--warn)}
.note code{font-family:var(--fm);font-size:12px;color:var(--accent)}
.tabs{display:flex;gap:4px;border-bottom:1px solid var(--border);margin-bottom:18px;flex-wrap:wrap}
.tab{border:0;background:none;padding:10px 14px 11px;margin-bottom:-1px;border-bottom:2px solid transparent;
font-size:13px;font-weight:700;letter-spacing:.1em;text-transform:uppercase;color:var(--muted);cursor:pointer}
.tab:hover{color:var(--text)}
.tab.on{color:var(--accent);border-bottom-color:var(--accent)}
.tab .n{margin-left:8px;font-family:var(--fm);font-size:11px;font-weight:600;letter-spacing:0;color:var(--muted2);text-transform:none}
.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;margin-bottom:14px;overflow:hidden}
.card-h{display:flex;align-items:center;gap:11px;padding:13px 16px;cursor:pointer;user-select:none}
.card-h:hover{background:var(--surface2)}
.card-h .caret{color:var(--muted2);font-size:9px;transition:transform .15s;width:10px}
.card.closed .caret{transform:rotate(-90deg)}
.card.closed .card-b{display:none}
.card-h h3{margin:0;font-size:13px;font-weight:700;letter-spacing:.1em;text-transform:uppercase}
.card-h .meta{color:var(--muted);font-size:12px;font-family:var(--fm)}
.card-b{border-top:1px solid var(--border)}
/* ---- parameter completeness: the number the handover turns on ---- */
.fill{padding:10px 18px;border-bottom:1px solid rgba(255,255,255,.04)}
.fill:last-child{border-bottom:0}
.fill-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px;align-items:baseline}
.fill-top b{font-family:var(--fm);font-weight:600;white-space:nowrap}
.fill-name{overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.req{font-size:9px;font-weight:700;letter-spacing:.08em;text-transform:uppercase;color:var(--accent);
border:1px solid var(--accent-line);border-radius:3px;padding:0 5px;margin-left:7px}
.bar{height:6px;background:rgba(255,255,255,.06);border-radius:3px;overflow:hidden;display:flex}
.bar i{display:block;height:100%}
.req.ph{color:var(--warn);border-color:var(--warn)}
.eid{color:var(--accent2);cursor:pointer}
.eid:hover{text-decoration:underline}
.ids{display:flex;gap:22px;flex-wrap:wrap;align-items:baseline;padding:10px 0 12px;
  font-size:12px;color:var(--muted)}
.ids b{color:var(--muted);font-weight:600;margin-right:6px}
.ids code{font-family:var(--fm);color:var(--text);background:var(--surface2);
  border:1px solid var(--border);border-radius:5px;padding:2px 7px;cursor:pointer}
.ids code:hover{border-color:var(--accent)}
.ids .hint{flex-basis:100%;color:var(--muted2);font-size:11.5px;line-height:1.5}
.fill .sample{font-family:var(--fm);font-size:10.5px;color:var(--muted2);margin-top:5px;
overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
/* ---- assets ---- */
.grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(188px,1fr));gap:12px;padding:14px 16px}
.fam{background:var(--surface2);border:1px solid var(--border);border-radius:9px;overflow:hidden;display:flex;flex-direction:column}
.fam .pic{display:block;width:100%;aspect-ratio:4/3;object-fit:contain;background:var(--tile);padding:4px;cursor:zoom-in}
.fam .pic.none{display:grid;place-items:center;color:#93a1b5;font-size:10px;letter-spacing:.1em;text-transform:uppercase;cursor:default;background:var(--surface3)}
.fam .body{padding:9px 11px 11px;display:flex;flex-direction:column;gap:3px;flex:1}
.fam .f{font-size:10px;letter-spacing:.1em;text-transform:uppercase;color:var(--muted2);overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.fam .t{font-size:13px;font-weight:600;line-height:1.3;word-break:break-word}
.fam .row{display:flex;align-items:center;gap:8px;margin-top:auto;padding-top:7px}
.fam .n{font-family:var(--fm);font-size:12px;color:var(--accent)}
.fam .gap{font-size:9.5px;font-weight:700;letter-spacing:.08em;text-transform:uppercase;border-radius:3px;
padding:1px 6px;color:#0b0600;background:var(--warn)}
table.t{width:100%;border-collapse:collapse}
table.t th{background:var(--surface2);color:var(--muted);font-size:10px;font-weight:700;letter-spacing:.12em;
text-transform:uppercase;text-align:left;padding:8px 12px;border-bottom:1px solid var(--border);white-space:nowrap}
table.t td{padding:7px 12px;border-bottom:1px solid rgba(255,255,255,0.04);vertical-align:top;font-size:13px}
table.t tr:last-child td{border-bottom:0}
table.t td.mono{font-family:var(--fm);font-size:12px}
table.t tr.open td{cursor:pointer}
table.t tr.open:hover td{background:var(--surface2)}
.params{background:var(--bg);padding:0}
.params table{width:100%;border-collapse:collapse}
.params td{padding:4px 12px;font-size:12px;border-bottom:1px solid rgba(255,255,255,.03);font-family:var(--fm)}
.params td:first-child{color:var(--muted);width:34%}
.params td.blank{color:var(--warn)}
.chip{display:inline-block;font-size:10px;font-weight:700;letter-spacing:.08em;text-transform:uppercase;
border-radius:3px;padding:1px 7px}
.chip.add{background:rgba(34,197,94,.15);color:var(--pass);border:1px solid rgba(34,197,94,.4)}
.chip.del{background:rgba(255,77,109,.14);color:var(--danger);border:1px solid rgba(255,77,109,.4)}
.chip.chg{background:rgba(249,115,22,.14);color:var(--warn);border:1px solid rgba(249,115,22,.4)}
.chip.rep{background:rgba(14,165,233,.14);color:var(--accent2);border:1px solid rgba(14,165,233,.4)}
.chip.mdl{background:var(--surface3);color:var(--muted);border:1px solid var(--border2);font-weight:600}
.models{display:flex;gap:6px;flex-wrap:wrap;margin-bottom:16px}
.models button{border:1px solid var(--border2);background:var(--surface);border-radius:999px;
padding:4px 13px;font-size:12px;cursor:pointer;color:var(--muted)}
.models button.on{background:var(--accent-soft);border-color:var(--accent-line);color:var(--accent);font-weight:600}
.models button .c{font-family:var(--fm);font-size:10.5px;margin-left:7px;opacity:.75}
.was{color:var(--danger);text-decoration:line-through}
.now{color:var(--pass)}
.empty{padding:44px 20px;text-align:center;color:var(--muted2);background:var(--surface);
border:1px dashed var(--border2);border-radius:10px;font-size:13px}
footer{border-top:1px solid var(--border);padding:18px 26px;text-align:center;font-size:10px;
letter-spacing:2px;color:var(--muted2);text-transform:uppercase}
.lb{position:fixed;inset:0;z-index:100;background:rgba(4,8,14,.85);display:none;place-items:center;padding:20px}
.lb.on{display:grid}
.lb figure{margin:0;background:var(--tile);border:1px solid var(--border2);border-radius:12px;padding:12px;width:min(640px,100%)}
.lb img{display:block;width:100%;border-radius:8px}
.lb figcaption{padding:10px 4px 2px;font-size:13px;font-weight:600;color:#17202c}
@media print{
  :root{--bg:#fff;--surface:#fff;--surface2:#f5f6f8;--surface3:#eceef2;--border:#dcdfe5;--border2:#c3c8d2;
  --accent:#0b7a66;--text:#111820;--muted:#4a5568;--muted2:#6b7788}
  body{background:#fff;background-image:none}
  .wm,.actions,.lb,footer,.tabs{display:none}
  header{position:static}.card{break-inside:avoid}
}";

    /// <summary>
    /// fillFor measures completeness as the share of assets with a real value, rounded to one
    /// decimal: 7 real out of 9 gives round(7000/9)/10 = 77.8. Placeholders only feed the second
    /// bar segment and their own count. fillFor covers the required names when any are given,
    /// otherwise every parameter seen on the listed assets. setModel must call regroup before
    /// render, because the tab counts and views read byCat, byFamily and withGaps. Only the tab and
    /// closed cards persist in localStorage. The CSV export ignores the model and search filters,
    /// and it quotes any field containing a quote, comma, newline or semicolon.
    /// </summary>
    private const string Js = @"const D = JSON.parse(document.getElementById('asset-data').textContent);
const SHOTS = D.shots || {}, ALL_ASSETS = D.assets || [];
const REQ = new Set(D.required || []);
const MODELS = D.models || [];
const DIFFS = D.diffs || [];
const ALL_MIXED = D.mixed || [];
const FLAGS = D.flags || [];
const MULTI = MODELS.length > 1;

// Which model is being looked at. -1 is all of them, which is the point of federating:
// one handover across the whole package, with each model one click away.
let MODEL = -1;
const inModel = a => MODEL < 0 || a.mi === MODEL;
let ASSETS = ALL_ASSETS;
let FILL = D.fill || [];

// Completeness is recomputed when the model filter changes, because ""80% filled"" across
// the package and ""80% filled in the HVAC model"" are different facts and both get asked.
function fillFor(list) {
  const names = REQ.size ? [...REQ]
    : [...new Set(list.flatMap(a => Object.keys(a.p)))];
  return names.map(name => {
    let filled = 0, placeholder = 0, blank = 0;
    const sample = [];
    for (const a of list) {
      const v = String(a.p[name] || '').trim();
      const k = kindOf(v);
      if (k === 'blank') { blank++; continue; }
      if (k === 'placeholder') placeholder++; else filled++;
      if (sample.length < 4 && !sample.includes(v)) sample.push(v);
    }
    // Per cent REAL, never per cent non-blank.
    return { param: name, filled, placeholder, blank, total: list.length,
             pct: list.length ? Math.round(filled * 1000 / list.length) / 10 : 0, sample };
  }).sort((a, b) => a.pct - b.pct || a.param.localeCompare(b.param));
}

function setModel(i) {
  MODEL = i;
  ASSETS = i < 0 ? ALL_ASSETS : ALL_ASSETS.filter(inModel);
  FILL = i < 0 && D.fill && D.fill.length ? D.fill : fillFor(ASSETS);
  regroup();
  render();
}

const S = { tab: Object.keys(SHOTS).length ? 'catalogue' : 'data', q: '', closed: {}, open: {} };
try {
  const saved = JSON.parse(localStorage.getItem('vortex-assets-v1') || '{}');
  for (const k of ['tab', 'closed']) if (saved[k] !== undefined) S[k] = saved[k];
} catch (e) {}
function save() {
  try { localStorage.setItem('vortex-assets-v1', JSON.stringify({ tab: S.tab, closed: S.closed })); } catch (e) {}
}

// Written down, but not an answer.
//
// ""TBD"" is a promise, not data. Counting it as filled is how a handover reads 90% complete
// when two thirds of it is real - measured on a live fire model: 10% blank, 22% TBD or NA,
// 67% real. Kept in step with QtoValues.NoAnswer on the C# side; the page recomputes
// completeness whenever the model filter changes, so both have to agree.
const NO_ANSWER = new Set(['tbd', 't.b.d', 't.b.d.', 'to be defined', 'to be determined',
  'to be decided', 'tbc', 't.b.c', 't.b.c.', 'to be confirmed', 'to be advised', 'tba',
  'na', 'n/a', 'n.a', 'n.a.', 'not applicable', 'not available', 'nil', 'null', 'unknown',
  '?', '??', '???', 'xxx', 'xx', '---', '--', 'none', '(none)', '<none>', 'undefined', '-',
  '0000', 'pending']);

// 'blank' | 'placeholder' | 'real'
function kindOf(v) {
  const s = String(v == null ? '' : v).trim();
  if (!s) return 'blank';
  return NO_ANSWER.has(s.toLowerCase()) ? 'placeholder' : 'real';
}
const isReal = v => kindOf(v) === 'real';

const esc = t => String(t == null ? '' : t).replace(/[&<>""']/g, c =>
  ({'&':'&amp;','<':'&lt;','>':'&gt;','""':'&quot;',""'"":'&#39;'}[c]));
const n = x => (x || 0).toLocaleString();
const pct = v => (v || 0).toFixed(1).replace(/\.0$/, '') + '%';
const hue = p => p >= 99 ? 'var(--pass)' : p >= 80 ? 'var(--accent)' : p >= 40 ? 'var(--warn)' : 'var(--danger)';

function matches(a) {
  if (!S.q) return true;
  const hay = (a.name + ' ' + a.cat + ' ' + a.lbl + ' ' + a.mark + ' ' + a.lvl).toLowerCase();
  return S.q.toLowerCase().split(/\s+/).filter(Boolean).every(w => hay.includes(w));
}

let byCat = {}, cats = [], byFamily = [], famByCat = {}, famCats = [], withGaps = [];

function regroup() {
  byCat = {};
  ASSETS.forEach(a => (byCat[a.cat] = byCat[a.cat] || []).push(a));
  cats = Object.keys(byCat).sort((x, y) => byCat[y].length - byCat[x].length || x.localeCompare(y));

  const m = new Map();
  for (const a of ASSETS) {
    let f = m.get(a.lbl);
    if (!f) m.set(a.lbl, f = { label: a.lbl, family: a.fam, type: a.typ, cat: a.cat,
                               n: 0, marks: [], levels: new Set(), models: new Set(), gaps: 0 });
    f.n++;
    f.models.add(a.mi);
    if (f.marks.length < 3 && a.mark) f.marks.push(a.mark);
    if (a.lvl) f.levels.add(a.lvl);
    if (gapsOf(a) > 0) f.gaps++;
  }
  byFamily = [...m.values()];

  famByCat = {};
  byFamily.forEach(f => (famByCat[f.cat] = famByCat[f.cat] || []).push(f));
  famCats = Object.keys(famByCat).sort((x, y) =>
    famByCat[y].length - famByCat[x].length || x.localeCompare(y));

  withGaps = ASSETS.filter(a => gapsOf(a) > 0);
}

// An asset missing a required parameter is the thing somebody has to go and fix.
// A required parameter answered ""TBD"" is still a gap. It is the gap nobody notices.
function gapsOf(a) {
  if (!REQ.size) return 0;
  let g = 0;
  REQ.forEach(p => { if (!isReal(a.p[p])) g++; });
  return g;
}


// Some viewers refuse the clipboard. Selecting the text is the next best thing: it is
// one keystroke from copied, and it never silently does nothing.
function select(el) {
  try {
    const r = document.createRange();
    r.selectNodeContents(el);
    const sel = window.getSelection();
    sel.removeAllRanges();
    sel.addRange(r);
  } catch (e) {}
}

function picture(label) {
  const src = SHOTS[label];
  return src ? `<img class=""pic"" loading=""lazy"" src=""${esc(src)}"" data-lbl=""${esc(label)}"" alt="""">`
             : '<span class=""pic none"">no picture</span>';
}

function fillHtml() {
  const rows = FILL.filter(f => !S.q || f.param.toLowerCase().includes(S.q.toLowerCase()));
  if (!rows.length) return '<div class=""empty"">No parameter matches that search.</div>';
  return `<section class=""card""><div class=""card-h"" style=""cursor:default"">
      <h3>Parameter completeness</h3>
      <span class=""meta"">${n(rows.length)} parameter${rows.length === 1 ? '' : 's'} across ${n(ASSETS.length)} assets</span></div>
    <div class=""card-b"">` + rows.map(f => `<div class=""fill"">
      <div class=""fill-top"">
        <span class=""fill-name"">${esc(f.param)}${REQ.has(f.param) ? '<span class=""req"">required</span>' : ''}${
          f.filled === 0 && f.placeholder > 0 ? '<span class=""req ph"">no real values</span>' : ''}</span>
        <b style=""color:${hue(f.pct)}"">${pct(f.pct)} <span style=""color:var(--muted2)"">${n(f.filled)}/${n(f.total)}</span></b>
      </div>
      <div class=""bar""><i style=""width:${Math.max(1, f.pct)}%;background:${hue(f.pct)}""></i>${
        f.placeholder ? `<i style=""width:${Math.round(1000 * f.placeholder / Math.max(1, f.total)) / 10}%;background:var(--warn);opacity:.55""></i>` : ''}</div>
      ${f.placeholder ? `<div class=""sample"" style=""color:var(--warn)"">${n(f.placeholder)} more say TBD, NA or similar &mdash; written down, but not an answer</div>` : ''}
      ${(f.sample || []).length ? `<div class=""sample"">e.g. ${esc(f.sample.join('  ·  '))}</div>` : ''}
    </div>`).join('') + '</div></section>';
}

// The catalogue: one card per family, with its picture and how many there are.
//
// This is the view somebody hands to a client or a maintenance contractor - not a list of
// 240 individual assets but ""this is what an AHU-01 looks like, there are eighteen of them"".
// The register had the pictures in it and drew a table instead; they were never shown.


function catalogueHtml() {
  let h = '';
  let shown = 0;
  for (const cat of famCats) {
    const list = famByCat[cat]
      .filter(f => !S.q || (f.label + ' ' + f.family + ' ' + f.cat).toLowerCase()
                            .includes(S.q.toLowerCase()))
      .sort((a, b) => b.n - a.n || a.label.localeCompare(b.label));
    if (!list.length) continue;
    shown += list.length;
    const closed = S.closed['cat:' + cat];
    const withPic = list.filter(f => SHOTS[f.label]).length;
    h += `<section class=""card${closed ? ' closed' : ''}"" data-card=""cat:${esc(cat)}"">
      <div class=""card-h"" data-act=""card""><span class=""caret"">\u25BC</span>
        <h3>${esc(cat)}</h3>
        <span class=""meta"">${n(list.length)} famil${list.length === 1 ? 'y' : 'ies'} \u00b7 ${n(list.reduce((t, f) => t + f.n, 0))} assets</span>
        <span class=""meta"" style=""margin-left:auto;color:var(--muted2)"">${n(withPic)}/${n(list.length)} photographed</span>
      </div>
      <div class=""card-b""><div class=""grid"">${list.map(f => `
        <div class=""fam"">
          ${picture(f.label)}
          <div class=""body"">
            ${f.family ? `<div class=""f"" title=""${esc(f.family)}"">${esc(f.family)}</div>` : ''}
            <div class=""t"">${esc(f.type || f.label)}</div>
            <div class=""row"">
              <span class=""n"">${n(f.n)}</span>
              ${f.gaps ? `<span class=""gap"">${n(f.gaps)} missing</span>` : ''}
            </div>
            ${f.marks.length ? `<div class=""who"">${esc(f.marks.join(', '))}${f.n > f.marks.length ? '\u2026' : ''}</div>` : ''}
            ${f.levels.size ? `<div class=""who"">${esc([...f.levels].slice(0, 3).join(', '))}${f.levels.size > 3 ? '\u2026' : ''}</div>` : ''}
            ${MULTI && MODEL < 0 ? `<div class=""who"">${[...f.models].map(i => esc(MODELS[i] ? MODELS[i].name : '?')).slice(0, 2).join(', ')}${f.models.size > 2 ? ' +' + (f.models.size - 2) : ''}</div>` : ''}
          </div>
        </div>`).join('')}</div></div></section>`;
  }
  if (!shown) return '<div class=""empty"">No family matches that search.</div>';
  const missing = byFamily.filter(f => !SHOTS[f.label]).length;
  return (missing ? `<div class=""note""><b>${n(byFamily.length - missing)} of ${n(byFamily.length)} families have a picture.</b>
      The rest were not photographed - run <b>Add pictures of the assets</b> in the app and save again.</div>` : '') + h;
}

function assetsHtml() {
  let h = '';
  for (const cat of cats) {
    const list = byCat[cat].filter(matches);
    if (!list.length) continue;
    const closed = S.closed[cat];
    const gaps = list.filter(a => gapsOf(a) > 0).length;
    h += `<section class=""card${closed ? ' closed' : ''}"" data-card=""${esc(cat)}"">
      <div class=""card-h"" data-act=""card""><span class=""caret"">▼</span>
        <h3>${esc(cat)}</h3><span class=""meta"">${n(list.length)} asset${list.length === 1 ? '' : 's'}</span>
        ${gaps ? `<span class=""chip chg"" style=""margin-left:auto"">${n(gaps)} missing data</span>` : ''}
      </div>
      <div class=""card-b""><table class=""t"">
        <thead><tr><th>Id</th><th>Mark</th><th>Family and type</th>${MULTI && MODEL < 0 ? '<th>Model</th>' : ''}<th>Level</th><th>Name</th><th>Data</th></tr></thead>
        <tbody>${list.map(a => {
          const g = gapsOf(a);
          const filled = Object.values(a.p).filter(isReal).length;
          return `<tr class=""open"" data-ext=""${esc(a.ext)}"">
            <td class=""mono eid"" title=""Revit element id - paste into Manage &rsaquo; Select by ID"">${
              esc(a.eid) || '<span style=""color:var(--muted2)"">—</span>'}</td>
            <td class=""mono"">${esc(a.mark) || '<span style=""color:var(--muted2)"">—</span>'}</td>
            <td><b>${esc(a.lbl)}</b></td>
            ${MULTI && MODEL < 0 ? `<td class=""mono"" style=""color:var(--muted)"">${esc(MODELS[a.mi] ? MODELS[a.mi].name : '')}</td>` : ''}
            <td class=""mono"">${esc(a.lvl)}</td>
            <td class=""mono"" style=""color:var(--muted)"">${esc(a.name)}</td>
            <td>${g ? `<span class=""chip chg"">${g} missing</span>`
                    : `<span class=""mono"" style=""color:var(--muted2)"">${filled} filled</span>`}</td>
          </tr>` + (S.open[a.ext] ? `<tr><td colspan=""${MULTI && MODEL < 0 ? 7 : 6}"" class=""params"">
            <div class=""ids"">
              <span><b>Revit element id</b> <code data-copy=""${esc(a.eid)}"">${esc(a.eid) || '—'}</code></span>
              <span><b>UniqueId</b> <code data-copy=""${esc(a.ext)}"">${esc(a.ext)}</code></span>
              <span class=""hint"">Click either to copy. The element id is what Select by ID takes;
                the UniqueId is the one that survives between versions, and what the comparison
                matches on.</span>
            </div><table>${
            Object.keys(a.p).sort().map(k => {
              const v = String(a.p[k] || '');
              const k2 = kindOf(v);
              return `<tr><td>${esc(k)}</td><td class=""${k2 === 'real' ? '' : 'blank'}""${
                k2 === 'placeholder' ? ' style=""color:var(--warn)"" title=""Written down, but not an answer""' : ''}>${
                k2 === 'blank' ? '(empty)' : esc(v)}</td></tr>`;
            }).join('')}</table></td></tr>` : '');
        }).join('')}</tbody></table></div></section>`;
  }
  return h || '<div class=""empty"">No asset matches that search.</div>';
}

// The diffs for whatever model is being looked at. Federated, each model has its own -
// a change in the HVAC model is not a change in the fire model, and merging them would
// make ""47 changes"" a number nobody can act on.
function diffsNow() {
  return MODEL < 0 ? DIFFS : DIFFS.filter(d => d.mi === MODEL);
}

function countChanges(d) {
  return d.added.length + d.deleted.length + d.changed.length + d.replaced.length;
}

// --------------------------------------------------------------- changed data
//
// Listing every difference flat is what made a real comparison unreadable: 64 elements,
// 6,076 rows, and four fifths of them one project adding or removing whole parameter sets
// between versions - the same fact repeated on every element. Buried in it, two rows said
// a sprinkler's temperature rating had gone to absolute zero.
//
// So the differences are sorted into what they are, the destructive ones lead, and the
// schema drift collapses into a single line that says it once.
function changedHtml(DIFF) {
  if (!DIFF.changed.length) return '';

  const kinds = { impossible: [], cleared: [], edited: [], filled: [], schema: [] };
  for (const c of DIFF.changed)
    for (const d of (c.deltas || []))
      (kinds[d.kind] || kinds.edited).push({ c, d });

  const total = DIFF.changed.reduce((t, c) => t + (c.deltas || []).length, 0);
  const worth = kinds.impossible.length + kinds.cleared.length + kinds.edited.length;

  let h = `<section class=""card""><div class=""card-h"" style=""cursor:default"">
      <h3>Changed data</h3>
      <span class=""meta"">${n(DIFF.changed.length)} asset${DIFF.changed.length === 1 ? '' : 's'},
        ${n(total)} difference${total === 1 ? '' : 's'}</span>
      <span class=""chip chg"" style=""margin-left:auto"">${n(worth)} worth reading</span></div>
    <div class=""card-b"">`;

  // The same edit made to forty sprinklers is one thing that happened, not forty. Grouped
  // by what changed and to what, with the assets it happened to underneath - which is also
  // how you tell a systematic change from somebody fixing one element.
  const table = (items, withWhy) => {
    const groups = new Map();
    for (const { c, d } of items) {
      const key = d.param + '\u0001' + d.old + '\u0001' + d.new;
      let g = groups.get(key);
      if (!g) groups.set(key, g = { d, assets: [] });
      g.assets.push(c);
    }
    const list = [...groups.values()].sort((a, b) => b.assets.length - a.assets.length);
    return `<table class=""t""><thead><tr>
      <th>Parameter</th><th>Was</th><th>Now</th>
      <th style=""text-align:right"">Assets</th>${withWhy ? '<th>Why</th>' : ''}
    </tr></thead><tbody>${list.map(g => {
      const names = g.assets.map(c => c.name);
      const shown = names.slice(0, 6).map(esc).join('  ·  ');
      return `<tr>
        <td class=""mono""><b>${esc(g.d.param)}</b>
          <div style=""color:var(--muted2);font-size:11px;font-family:var(--fh)"">${shown}${
            names.length > 6 ? '  ·  and ' + n(names.length - 6) + ' more' : ''}</div>
          <div class=""mono"" style=""color:var(--muted2);font-size:11px"">${
            g.assets.slice(0, 10).map(c => `<span class=""eid"" data-copy=""${esc(c.eid || '')}"">${
              esc(c.eid || '')}</span>`).filter(x => x.indexOf('></span>') === -1).join(' ')
          }${g.assets.length > 10 ? ' …' : ''}</div></td>
        <td class=""mono was"">${esc(g.d.old) || '(empty)'}</td>
        <td class=""mono now"">${esc(g.d.new) || '(empty)'}</td>
        <td class=""mono"" style=""text-align:right"">${n(g.assets.length)}</td>
        ${withWhy ? `<td style=""color:var(--danger)"">${esc(g.d.why || '')}</td>` : ''}</tr>`;
    }).join('')}</tbody></table>`;
  };

  if (kinds.impossible.length) {
    const impAssets = new Set(kinds.impossible.map(x => x.c.ext)).size;
    h += `<div class=""note bad""><b>${n(kinds.impossible.length)} value${
      kinds.impossible.length === 1 ? '' : 's'} that cannot be true, across ${n(impAssets)}
      asset${impAssets === 1 ? '' : 's'}.</b> Revit shows a cleared temperature as absolute
      zero and a cleared dimension as nought. These were not changed, they were emptied
      &mdash; and in a flat list of differences they are indistinguishable from an ordinary
      edit. This is the first thing to check in the model.</div>`
      + table(kinds.impossible, true);
  }

  if (kinds.cleared.length) {
    h += `<div class=""note warn"" style=""margin-top:18px""><b>${n(kinds.cleared.length)} value${
      kinds.cleared.length === 1 ? '' : 's'} lost.</b> These had a real answer in v${DIFF.from}
      and now hold nothing, or a placeholder.</div>` + table(kinds.cleared, false);
  }

  if (kinds.edited.length) {
    h += `<div class=""note"" style=""margin-top:18px""><b>${n(kinds.edited.length)} edit${
      kinds.edited.length === 1 ? '' : 's'}.</b> One real value became another.</div>`
      + table(kinds.edited, false);
  }

  if (kinds.filled.length) {
    h += `<div class=""note"" style=""margin-top:18px""><b>${n(kinds.filled.length)} newly
      answered.</b> Empty or TBD in v${DIFF.from}, filled in now.</div>`
      + table(kinds.filled, false);
  }

  // The schema drift, said once instead of once per element.
  if (kinds.schema.length) {
    const byParam = {};
    for (const { d } of kinds.schema) {
      const k = d.param;
      const e = byParam[k] || (byParam[k] = { param: k, n: 0, gone: 0, came: 0 });
      e.n++;
      if (String(d.new || '').trim() === '' && String(d.old || '').trim() !== '') e.gone++;
      else e.came++;
    }
    const list = Object.values(byParam).sort((a, b) => b.n - a.n);
    h += `<div class=""note"" style=""margin-top:18px""><b>${n(kinds.schema.length)} difference${
      kinds.schema.length === 1 ? '' : 's'} are the same parameters changing across the whole
      model</b> &mdash; ${n(list.length)} parameter${list.length === 1 ? '' : 's'} that came or
      went between the two versions. That is a change to the project's parameters, not to any
      of these assets, so it is counted once here rather than repeated on every one of them.
      <span class=""mono"" style=""display:block;margin-top:8px;color:var(--muted)"">${
        list.slice(0, 40).map(e => esc(e.param) + (e.gone > e.came ? ' (gone)' : ' (new)')).join('  ·  ')
      }${list.length > 40 ? '  ·  and ' + n(list.length - 40) + ' more' : ''}</span></div>`;
  }

  return h + '</div></section>';
}

function diffHtml() {
  const list = diffsNow();
  if (!list.length)
    return '<div class=""empty"">' + (MODEL < 0 && MULTI
      ? 'None of these models has an earlier capture to compare against yet. Capture them again after the next publish.'
      : 'This is the first capture of this model, so there is nothing to compare it against yet. Capture it again after the next publish.')
      + '</div>';

  const sec = (title, chip, count, body) => count
    ? `<section class=""card""><div class=""card-h"" style=""cursor:default"">
         <h3>${title}</h3><span class=""meta"">${n(count)}</span>
         <span class=""chip ${chip}"" style=""margin-left:auto"">${chip === 'add' ? 'added' : chip === 'del' ? 'removed' : chip === 'chg' ? 'edited' : 're-drawn'}</span></div>
       <div class=""card-b"">${body}</div></section>` : '';

  const rows = items => `<table class=""t""><thead><tr><th>Id</th><th>Mark</th><th>Family and type</th><th>Category</th><th>Name</th></tr></thead>
    <tbody>${items.map(a => `<tr>
      <td class=""mono eid"" data-copy=""${esc(a.eid || '')}"">${esc(a.eid) || '—'}</td>
      <td class=""mono"">${esc(a.mark)}</td><td><b>${esc(a.lbl)}</b></td>
      <td>${esc(a.cat)}</td><td class=""mono"" style=""color:var(--muted)"">${esc(a.name)}</td></tr>`).join('')}</tbody></table>`;

  let h = '';
  for (const DIFF of list) {
    const total = countChanges(DIFF);
    if (list.length > 1)
      h += `<div class=""note""><b>${esc(DIFF.model)}</b> &mdash; ${n(total)} change${total === 1 ? '' : 's'} since v${DIFF.from}.</div>`;
    h += sec('New assets', 'add', DIFF.added.length, rows(DIFF.added));
    h += sec('Assets no longer there', 'del', DIFF.deleted.length, rows(DIFF.deleted));
    h += changedHtml(DIFF);
    h += sec('Re-drawn', 'rep', DIFF.replaced.length,
      `<div class=""note"" style=""margin:14px 16px"">These were deleted and drawn again rather than edited:
         same family and category, a new Revit id. Counted here instead of as a removal plus an
         addition, which is what they look like otherwise.</div>
       <table class=""t""><thead><tr><th>Asset</th><th>Category</th></tr></thead><tbody>${
        DIFF.replaced.map(r => `<tr><td><b>${esc(r.name)}</b></td><td>${esc(r.cat)}</td></tr>`).join('')}</tbody></table>`);
  }
  return h || '<div class=""empty"">Nothing changed since the previous capture.</div>';
}

// One row of buttons: the whole package, then each model.
function modelsHtml() {
  if (!MULTI) return '';
  const btn = (i, label, count) =>
    `<button data-act=""model"" data-i=""${i}"" class=""${MODEL === i ? 'on' : ''}"">${esc(label)}<span class=""c"">${n(count)}</span></button>`;
  return '<div class=""models"">'
    + btn(-1, 'All models', ALL_ASSETS.length)
    + MODELS.map((m, i) => btn(i, m.name + (m.version ? ' v' + m.version : ''), m.assets)).join('')
    + '</div>';
}

// --------------------------------------------------------------------- checks
//
// The one part of this report that points at what is NOT in it.
//
// Everything else here describes the assets that were found. This describes the ones that
// probably should have been: a family type where fifty-eight instances are flagged and two
// are not is a data-entry slip, and no amount of reading a list of assets would show it,
// because the two that matter are the ones missing from the list.
function qaHtml(mixed) {
  let h = '';

  // ---- family types that are only partly flagged ----
  if (mixed.length) {
    const slips = mixed.filter(m => m.no / (m.yes + m.no) <= 0.25).length;
    h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
        <h3>Family types that are only partly flagged</h3>
        <span class=""meta"">${n(mixed.length)} type${mixed.length === 1 ? '' : 's'}</span></div>
      <div class=""card-b"">
        <div class=""note${slips ? ' bad' : ' warn'}"">These family types have instances both
        marked and not marked as assets. Where nearly all of them are marked, the handful
        that are not are usually an oversight rather than a decision${slips
          ? ` &mdash; <b>${n(slips)}</b> of these are three quarters flagged or more`
          : ''}. The unmarked ones are not in this register, so this is the only place they
        appear.</div>
        <table class=""t""><thead><tr><th>Family type</th><th>Category</th>
          <th style=""text-align:right"">Assets</th>
          <th style=""text-align:right"">Not assets</th>
          <th style=""text-align:right"">Flagged</th></tr></thead><tbody>`;
    for (const m of mixed) {
      const pc = Math.round(100 * m.yes / (m.yes + m.no));
      h += `<tr><td><b>${esc(m.label)}</b></td><td>${esc(m.cat || '')}</td>
        <td style=""text-align:right"">${n(m.yes)}</td>
        <td style=""text-align:right;color:${pc >= 75 ? 'var(--danger)' : 'var(--warn)'}"">${n(m.no)}</td>
        <td style=""text-align:right;color:var(--muted)"">${pc}%</td></tr>`;
    }
    h += '</tbody></table></div></section>';
  } else {
    h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
        <h3>Family types that are only partly flagged</h3>
        <span class=""meta"">none</span></div>
      <div class=""card-b""><div class=""note"">Every family type here is either all assets or
      none of them. That is what consistent flagging looks like.</div></div></section>`;
  }

  // ---- which parameter actually marks the assets ----
  if (FLAGS.length) {
    h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
        <h3>Parameters that read like a yes/no flag</h3>
        <span class=""meta"">${n(FLAGS.length)} found</span></div>
      <div class=""card-b"">
        <div class=""note"">Every parameter in this model whose values are all yes or no, and
        how many elements say each. This register was built from
        <b>${esc(D.param || '')}</b>. If that was the wrong choice, the right one is almost
        certainly in this list. Counted over a sample of the model, so these are for
        recognising the parameter rather than for quoting.</div>
        <table class=""t""><thead><tr><th>Parameter</th>
          <th style=""text-align:right"">Yes</th>
          <th style=""text-align:right"">No</th></tr></thead><tbody>`;
    for (const f of FLAGS) {
      const used = f.name === D.param;
      h += `<tr><td><b>${esc(f.name)}</b>${used ? '<span class=""req"">used</span>' : ''}</td>
        <td style=""text-align:right"">${n(f.yes)}</td>
        <td style=""text-align:right;color:var(--muted)"">${n(f.no)}</td></tr>`;
    }
    h += '</tbody></table></div></section>';
  }

  // ---- columns that look complete and hold nothing ----
  //
  // On a real fire model, 46 of 338 parameters were TBD or NA on every single asset. They
  // read as 100% complete in any check that only asks whether a field is empty, and they
  // are the ones a maintenance contractor needs: expected life, inspection date, serial
  // number, part number. This section exists because nothing else would ever show them.
  const hollow = FILL.filter(f => f.filled === 0 && f.placeholder > 0)
                     .sort((a, b) => b.placeholder - a.placeholder);
  if (hollow.length) {
    h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
        <h3>Parameters that are filled in but say nothing</h3>
        <span class=""meta"">${n(hollow.length)} of ${n(FILL.length)}</span></div>
      <div class=""card-b"">
        <div class=""note bad"">Every asset answers these with TBD, NA or similar. Nothing is
        blank, so they pass any check that only looks for empty fields &mdash; and they
        contain no information at all. These are usually the handover parameters somebody
        intended to come back to.</div>
        <table class=""t""><thead><tr><th>Parameter</th>
          <th style=""text-align:right"">Assets</th>
          <th>What they all say</th></tr></thead><tbody>`;
    for (const f of hollow) {
      h += `<tr><td><b>${esc(f.param)}</b>${REQ.has(f.param) ? '<span class=""req"">required</span>' : ''}</td>
        <td style=""text-align:right;color:var(--warn)"">${n(f.placeholder)}</td>
        <td style=""color:var(--muted)"">${esc((f.sample || []).join('  ·  '))}</td></tr>`;
    }
    h += '</tbody></table></div></section>';
  }

  // ---- the assets with the most missing data ----
  const req = REQ.size ? [...REQ] : null;
  const gaps = ASSETS.map(a => {
    const names = req || Object.keys(a.p || {});
    let empty = 0, ph = 0;
    for (const k of names) {
      const kk = kindOf((a.p || {})[k]);
      if (kk === 'blank') empty++; else if (kk === 'placeholder') ph++;
    }
    return { a, empty, ph, of: names.length };
  }).filter(g => g.empty + g.ph > 0).sort((x, y) => (y.empty + y.ph) - (x.empty + x.ph));
  const worst = gaps.slice(0, 300);

  if (worst.length) {
    h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
        <h3>Assets with the most missing${req ? ' required' : ''} data</h3>
        <span class=""meta"">${n(gaps.length)} of ${n(ASSETS.length)} asset${
          ASSETS.length === 1 ? '' : 's'}</span></div>
      <div class=""card-b"">
        <div class=""note"">How many of the ${req ? 'required parameters' : 'parameters'} each
        asset leaves unanswered, worst first, which is the order to fix them in${
          gaps.length > worst.length ? `. The worst ${n(worst.length)} are listed` : ''}.
        A parameter saying TBD or NA counts here: it was written down, but it is not an
        answer, and it is the kind of gap nothing else flags.</div>
        <table class=""t""><thead><tr><th>Id</th><th>Asset</th><th>Category</th><th>Mark</th>
          <th style=""text-align:right"">Empty</th>
          <th style=""text-align:right"">TBD / NA</th>
          <th style=""text-align:right"">Answered</th></tr></thead><tbody>`;
    for (const g of worst) {
      const real = g.of - g.empty - g.ph;
      const pc = Math.round(100 * real / Math.max(1, g.of));
      h += `<tr><td class=""mono eid"" data-copy=""${esc(g.a.eid)}"">${esc(g.a.eid) || '—'}</td>
        <td><b>${esc(g.a.lbl || g.a.name || '')}</b></td>
        <td>${esc(g.a.cat || '')}</td><td>${esc(g.a.mark || '')}</td>
        <td style=""text-align:right;color:${g.empty ? 'var(--danger)' : 'var(--muted2)'}"">${g.empty}</td>
        <td style=""text-align:right;color:${g.ph ? 'var(--warn)' : 'var(--muted2)'}"">${g.ph}</td>
        <td style=""text-align:right;color:${hue(pc)}"">${real} of ${g.of}</td></tr>`;
    }
    h += '</tbody></table></div></section>';
  }

  return h;
}

function render() {
  save();
  const changes = diffsNow().reduce((t, d) => t + countChanges(d), 0);
  const mixedNow = ALL_MIXED.filter(m => MODEL < 0 || m.mi === MODEL);
  // The badge counts every finding, not just the mixed types - a report with no mixed
  // types but forty hollow columns must not show a quiet zero.
  const hollowNow = FILL.filter(f => f.filled === 0 && f.placeholder > 0).length;
  const tabs = [['data', 'Completeness', FILL.length],
                ['qa', 'Checks', mixedNow.length + hollowNow],
                ['catalogue', 'Catalogue', byFamily.length],
                ['assets', 'Assets', ASSETS.length],
                ['changes', 'Changes', changes]];
  let h = '<nav class=""tabs"">' + tabs.map(([id, label, count]) =>
    `<button class=""tab${S.tab === id ? ' on' : ''}"" data-act=""tab"" data-tab=""${id}"">${label}<span class=""n"">${n(count)}</span></button>`
  ).join('') + '</nav>';
  h = modelsHtml() + h;
  h += S.tab === 'data' ? fillHtml()
     : S.tab === 'qa' ? qaHtml(mixedNow)
     : S.tab === 'catalogue' ? catalogueHtml()
     : S.tab === 'assets' ? assetsHtml()
     : diffHtml();
  document.getElementById('main').innerHTML = h;
}

document.addEventListener('click', e => {
  // Click an id to copy it. The element id goes straight into Revit's Select by ID, and
  // that is the whole point of showing it - reading it off the screen and typing it back
  // in is how transcription errors get into a handover.
  const idCell = e.target.closest('[data-copy]');
  if (idCell && idCell.dataset.copy) {
    e.stopPropagation();                      // not also a row expand
    const text = idCell.dataset.copy;
    const flash = (msg) => {
      const was = idCell.textContent;
      idCell.textContent = msg;
      setTimeout(() => { idCell.textContent = was; }, 900);
    };
    try {
      navigator.clipboard.writeText(text).then(() => flash('copied'), () => select(idCell));
    } catch (err) { select(idCell); }
    return;
  }

  const img = e.target.closest('img.pic');
  if (img) {
    document.getElementById('lb-img').src = img.src;
    document.getElementById('lb-cap').textContent = img.dataset.lbl;
    document.getElementById('lb').classList.add('on');
    return;
  }
  if (e.target.closest('#lb')) { document.getElementById('lb').classList.remove('on'); return; }
  const row = e.target.closest('tr.open');
  if (row) {
    const id = row.dataset.ext;
    if (S.open[id]) delete S.open[id]; else S.open[id] = 1;
    render();
    return;
  }
  const b = e.target.closest('[data-act]');
  if (!b) return;
  switch (b.dataset.act) {
    case 'model': setModel(Number(b.dataset.i)); window.scrollTo(0, 0); return;
    case 'tab': S.tab = b.dataset.tab; window.scrollTo(0, 0); break;
    case 'card': {
      const k = b.closest('.card').dataset.card;
      if (S.closed[k]) delete S.closed[k]; else S.closed[k] = 1;
      break;
    }
    case 'expand': S.closed = {}; break;
    case 'collapse': cats.forEach(c => S.closed[c] = 1); break;
    case 'csv': exportCsv(); return;
    case 'print': S.closed = {}; render(); setTimeout(() => window.print(), 50); return;
    default: return;
  }
  render();
});
document.addEventListener('keydown', e => {
  if (e.key === 'Escape') document.getElementById('lb').classList.remove('on');
});
let qt;
document.addEventListener('input', e => {
  if (e.target.id !== 'q') return;
  clearTimeout(qt);
  qt = setTimeout(() => { S.q = e.target.value.trim(); render(); }, 200);
});

// Every asset, every parameter: the handover sheet, not a summary of it.
function exportCsv() {
  const names = [];
  const seen = new Set();
  ALL_ASSETS.forEach(a => Object.keys(a.p).forEach(k => { if (!seen.has(k)) { seen.add(k); names.push(k); } }));
  names.sort();
  const head = (MULTI ? ['Model'] : []).concat(
    ['Category', 'Family and type', 'Mark', 'Level', 'Element',
     'Element id', 'UniqueId']).concat(names);
  const lines = [head];
  // Always every asset in the register, not the filtered view: this is the handover sheet.
  ALL_ASSETS.forEach(a => lines.push(
    (MULTI ? [MODELS[a.mi] ? MODELS[a.mi].name : ''] : [])
      .concat([a.cat, a.lbl, a.mark, a.lvl, a.name, a.eid, a.ext])
      .concat(names.map(k => a.p[k] || ''))));
  const csv = '\uFEFF' + lines.map(l => l.map(x => {
    const s = String(x == null ? '' : x);
    return /["",\n;]/.test(s) ? '""' + s.replace(/""/g, '""""') + '""' : s;
  }).join(',')).join('\r\n');
  const a = document.createElement('a');
  a.href = URL.createObjectURL(new Blob([csv], { type: 'text/csv;charset=utf-8' }));
  a.download = (D.model || 'model') + '_assets.csv';
  document.body.appendChild(a); a.click(); a.remove();
}

regroup();
render();";

    /// <summary>
    /// Encodes text for HTML through ValueFormatter.EncodeHtml. Overloading on string and int lets
    /// callers write Html(x) for either kind of value.
    /// </summary>
    private static string Html(string s) => ValueFormatter.EncodeHtml(s);

    /// <summary>
    /// Formats an integer with the format string returned by StringDecoder.GetString64 under the
    /// invariant culture. Any culture-sensitive symbols in the result therefore stay the same
    /// whatever the regional settings of the machine that runs it.
    /// </summary>
    private static string Html(int a) => a.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Shared serializer settings with indentation turned off, so output has no added whitespace or
    /// line breaks between tokens. Because the field is static readonly, one options instance is
    /// reused across calls rather than built each time.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = false };
}
