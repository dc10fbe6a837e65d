/*
 * Supplies the stylesheet and browser script for an HTML dashboard of drawing reviews, small
 * helpers that format numbers, HTML and JSON, and plain data classes for drawing entries, search
 * filters and per-approver and per-initiator statistics. The script runs as soon as it loads. It
 * fills the initSel and apprSel drop-downs with sorted names from INITIATORS and APPROVERS, shows
 * the first name, and redraws KPI tiles, bars and a ten-bucket review-time histogram whenever the
 * choice changes. INITIATORS, APPROVERS, TEAM_MEDIAN and the target element ids must therefore
 * exist before the script runs. An empty name list leaves its drop-down disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Reporting;
using Resources;

namespace Reporting2
{
    public static partial class DashboardTemplate
    {
        private const int BAR_ROW_LIMIT = 200;

        /* The stylesheet kept as verbatim CSS instead of per-rule C# string literals. */
        private const string CSS = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace}
*{box-sizing:border-box;margin:0;padding:0}
body{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}
.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}
.page{position:relative;z-index:1}
header{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}
.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}
.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}
.header-right{display:flex;align-items:center;gap:20px}
.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase;max-width:360px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}
.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto}
.hero h1{font-size:32px;font-weight:700;letter-spacing:1px}
.hero .one{margin-top:14px;font-size:17px;color:var(--text);line-height:1.5;max-width:900px}
.hero .one b{color:var(--accent)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;margin-top:22px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:126px}
.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}
.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.kpi-sub{font-size:11px;color:var(--muted);margin-top:4px;font-family:var(--fm)}
.content{max-width:1400px;margin:0 auto;padding:32px}
.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}
.section-title::after{content:'';flex:1;height:1px;background:var(--border)}
.cols{display:grid;grid-template-columns:repeat(auto-fit,minmax(340px,1fr));gap:16px;margin-bottom:34px}
.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}
.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}
.card .pad{padding:18px}
.bar-row{padding:9px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}.bar-row:last-child{border-bottom:none}
.bar-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px}
.bar-top b{font-family:var(--fm);font-weight:600;white-space:nowrap}
.bar{height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}
.bar i{display:block;height:100%;border-radius:3px}
.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}
.note b{color:var(--text)}
.note.warn{border-left-color:var(--warn)}
.donut-wrap{display:flex;gap:28px;align-items:center;flex-wrap:wrap;padding:18px}
.donut{flex:0 0 auto}
.legend{flex:1;min-width:260px;display:flex;flex-direction:column;gap:7px}
.legend div{display:flex;align-items:center;gap:10px;font-size:13px}
.legend i{width:11px;height:11px;border-radius:3px;flex:0 0 auto}
.legend span{flex:1}
.legend b{font-family:var(--fm);font-weight:600}
.legend em{font-style:normal;color:var(--muted);font-family:var(--fm);font-size:11px;min-width:46px;text-align:right}
.exp-head{display:flex;align-items:center;gap:14px;flex-wrap:wrap;padding:14px 18px;border-bottom:1px solid var(--border)}
.exp-head label{font-family:var(--fm);font-size:11px;letter-spacing:2px;text-transform:uppercase;color:var(--muted)}
select.picker{font-family:var(--fm);font-size:13px;padding:9px 14px;border:1px solid var(--border);background:var(--surface2);color:var(--text);cursor:pointer;min-width:260px;border-radius:5px;outline:none}
select.picker:focus{border-color:var(--accent)}
.mini-row{display:grid;grid-template-columns:repeat(auto-fit,minmax(142px,1fr));border-bottom:1px solid var(--border)}
.mini{padding:14px 16px;border-right:1px solid var(--border);border-top:2px solid var(--c,var(--accent))}
.mini:last-child{border-right:none}
.mini .v{font-family:var(--fm);font-size:21px;font-weight:600;line-height:1}
.mini .l{font-family:var(--fm);font-size:10px;color:var(--muted);text-transform:uppercase;letter-spacing:1.4px;margin-top:6px}
.mini .s{font-size:11px;color:var(--muted);margin-top:3px}
.hist{display:flex;align-items:flex-end;gap:3px;height:150px;padding:18px 18px 0}
.hist div{flex:1;background:var(--accent);border-radius:2px 2px 0 0;min-height:2px;position:relative}
.hist div:hover{background:var(--accent2)}
.hist-x{display:flex;justify-content:space-between;padding:7px 18px 16px;font-family:var(--fm);font-size:10px;color:var(--muted)}
.spark{padding:18px;overflow-x:auto}
.tscroll{overflow-x:auto}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px;min-width:620px}
.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:8px 14px;vertical-align:top}
.td-name{color:var(--text);font-weight:600}
.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}
.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;white-space:nowrap}
.t-ok{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.t-no{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.t-warn{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}
.empty{padding:26px 18px;color:var(--muted);font-size:13px}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}.badge-type{display:none}}";

        // Everything interactive, kept as verbatim JavaScript like the CSS above, so it can be
        // read and syntax-checked as a file rather than as C# string literals.
        private const string JS = @"function dur(h){h=Number(h);if(h<24)return h.toFixed(1)+'h';if(h<168)return (h/24).toFixed(1)+'d';return (h/168).toFixed(1)+'w';}
function esc(s){return String(s).replace(/[&<>""]/g,function(c){return {'&':'&amp;','<':'&lt;','>':'&gt;','""':'&quot;'}[c];});}
function mini(label,value,sub,colour){return '<div class=""mini"" style=""--c:'+colour+'""><div class=""v"" style=""color:'+colour+'"">'+value+'</div><div class=""l"">'+esc(label)+'</div>'+(sub?'<div class=""s"">'+esc(sub)+'</div>':'')+'</div>';}
function bars(items,unit){var max=1;items.forEach(function(i){if(i[1]>max)max=i[1];});var h='';items.forEach(function(i){var w=100*i[1]/max;h+='<div class=""bar-row""><div class=""bar-top""><span>'+esc(i[0])+'</span><b>'+i[1]+' '+unit+'</b></div><div class=""bar""><i style=""width:'+w.toFixed(1)+'%;background:'+i[2]+'""></i></div></div>';});return h;}

function fill(id,names,cb){var sel=document.getElementById(id);if(!sel)return;names.forEach(function(n){var o=document.createElement('option');o.value=n;o.textContent=n;sel.appendChild(o);});if(names.length){sel.value=names[0];cb(names[0]);sel.addEventListener('change',function(){cb(sel.value);});}else{sel.disabled=true;}}

function showInitiator(name){
  var d=INITIATORS.find(function(x){return x.name===name;});if(!d)return;
  document.getElementById('initKpis').innerHTML=[
    mini('Drawings',d.total,'submitted','#00d4aa'),
    mini('Approved',d.approved,d.approvalRate+'% approved','#22c55e'),
    mini('Rejected',d.rejected,'needs rework','#ff4d6d'),
    mini('Resubmitted',d.resubmitted,d.resubmitRate+'% of theirs','#f97316'),
    mini('Fixed after',d.resubmittedThenApproved,'resubmit then approved','#0ea5e9'),
    mini('Rounds each',d.avgRounds,'1.0 = first time','#5a7090')
  ].join('');
  document.getElementById('initBars').innerHTML=bars([
    ['Approved',d.approved,'#22c55e'],['Rejected',d.rejected,'#ff4d6d'],
    ['Revise & Resubmit',d.revise,'#f97316'],['Open',d.open,'#eab308'],
    ['Void',d['void'],'#5a7090'],['Other',d.other,'#0ea5e9']
  ].filter(function(x){return x[1]>0;}),'drawings');
}

function showApprover(name){
  var d=APPROVERS.find(function(x){return x.name===name;});if(!d)return;
  var sorted=APPROVERS.map(function(x){return x.median;}).sort(function(a,b){return a-b;});
  var rank=sorted.indexOf(d.median)+1;
  var faster=sorted.length>1?Math.round(100*(sorted.length-rank)/(sorted.length-1)):100;
  document.getElementById('apprKpis').innerHTML=[
    mini('Reviews',d.reviews,'completed and timed','#00d4aa'),
    mini('Median',dur(d.median),'typical','#0ea5e9'),
    mini('Average',dur(d.avg),'mean','#5a7090'),
    mini('Fastest',dur(d.min),'best single','#22c55e'),
    mini('Slowest',dur(d.max),'worst single','#ff4d6d'),
    mini('Team rank','#'+rank+' / '+sorted.length,'faster than '+faster+'%',
         d.median<=TEAM_MEDIAN?'#22c55e':'#f97316')
  ].join('');

  // Ten buckets across this person's own range, so the shape is visible whatever the scale.
  var hrs=d.hours,lo=hrs[0],hi=hrs[hrs.length-1],n=10;
  var span=(hi-lo)||1,buckets=new Array(n).fill(0);
  hrs.forEach(function(h){var b=Math.min(n-1,Math.floor((h-lo)/span*n));buckets[b]++;});
  var peak=Math.max.apply(null,buckets)||1;
  var h='<div class=""hist"">';
  buckets.forEach(function(c,i){
    var from=lo+span*i/n,to=lo+span*(i+1)/n;
    h+='<div style=""height:'+(100*c/peak).toFixed(1)+'%"" title=""'+dur(from)+' to '+dur(to)+': '+c+' reviews""></div>';
  });
  h+='</div><div class=""hist-x""><span>'+dur(lo)+'</span><span>spread of '+hrs.length+' reviews</span><span>'+dur(hi)+'</span></div>';
  h+=bars([['This approver',Number(d.median.toFixed(2)),d.median<=TEAM_MEDIAN?'#22c55e':'#ff4d6d'],
           ['Team median',Number(TEAM_MEDIAN.toFixed(2)),'#5a7090']],'h');
  document.getElementById('apprHist').innerHTML=h;
}

fill('initSel',INITIATORS.map(function(d){return d.name;}).sort(),showInitiator);
fill('apprSel',APPROVERS.map(function(d){return d.name;}).sort(),showApprover);";

        /// <summary>
        /// Hands HTML escaping to ValueFormatter.EncodeHtml. KpiCard applies it only to the
        /// optional sub text.
        /// </summary>
        private static string Html(string s)
        {
            return ValueFormatter.EncodeHtml(s);
        }

        /// <summary>
        /// Formats whole numbers with comma thousands separators under the invariant culture, so
        /// the output is the same whatever the machine's locale: 1234567 gives "1,234,567".
        /// </summary>
        private static string Num(int n)
        {
            return n.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds to one decimal place and keeps the grouping: 1234.56 gives "1,234.6".
        /// </summary>
        private static string Num(double n)
        {
            return n.ToString("N1", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Serializes any object to compact single-line JSON with System.Text.Json and builds new
        /// options on every call. No naming policy is set, so public properties keep their C# names
        /// and casing.
        /// </summary>
        private static string Json(object o)
        {
            return System.Text.Json.JsonSerializer.Serialize(o, new System.Text.Json.JsonSerializerOptions { WriteIndented = false });
        }

        /// <summary>
        /// Gives two fixed decimals with no grouping separators: 1234.567 gives "1234.57". The
        /// invariant culture keeps the dot as the decimal separator on any locale.
        /// </summary>
        private static string Fixed2(double h)
        {
            return h.ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends one KPI tile (a value line, a label line and an optional sub line) to the
        /// builder held in the caller's RenderBuffer. The buffer is passed by ref, so the method
        /// works on the caller's own struct and not on a copy of it.
        /// </summary>
        private static void KpiCard(string value, string label, string colour, [Optional] string sub, ref RenderBuffer buffer)
        {
            // The opening markup comes from the two StringDecoder calls, with colour placed
            // between them. Value and label are appended exactly as given, and only sub goes
            // through Html, so callers pass value and label already fit for HTML. A null sub emits
            // no sub line at all, while an empty string still emits an empty kpi-sub div.
            buffer.Builder.Append(StringDecoder.GetString199() + colour + StringDecoder.GetString106() + value + "</div>")
                .Append("<div class=\"kpi-label\">" + label + "</div>")
                .Append(sub != null ? "<div class=\"kpi-sub\">" + Html(sub) + "</div>" : "")
                .Append("</div>");
        }

        /// <summary>
        /// Holds the StringBuilder that KpiCard writes into, so one builder can be threaded by ref
        /// through several render calls.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct RenderBuffer
        {
            /// <summary>
            /// A public field, so callers set the builder directly before any append. Each tile
            /// then lands in this one shared builder.
            /// </summary>
            public StringBuilder Builder;
        }
    }

    /// <summary>
    /// Records one drawing submission for reporting: who sent it and from which department, its
    /// reference, attachments and comments, review rounds and hours, status, subject and reviewer.
    /// String and list properties start empty rather than null, so the derived flags and counts
    /// below work on a freshly created instance.
    /// </summary>
    public sealed class DrawingEntry
    {
        public long SubmittedAt { get; set; }

        public string Name { get; set; } = "";

        public string Department { get; set; } = "";

        public string Reference { get; set; } = "";

        public List<string> Attachments { get; set; } = new List<string>();

        public List<string> Comments { get; set; } = new List<string>();

        public int Rounds { get; set; }

        /// <summary>
        /// Nullable, so an entry can carry no review time at all, and a null here is distinct from
        /// zero hours.
        /// </summary>
        public double? ReviewHours { get; set; }

        public string Status { get; set; } = "";

        public string Subject { get; set; } = "";

        public string Reviewer { get; set; } = "";

        /// <summary>
        /// Becomes true as soon as Subject holds any character. Only the length is checked, so a
        /// subject of nothing but spaces also counts.
        /// </summary>
        public bool HasSubject
        {
            get { return Subject.Length > 0; }
        }

        public string Notes { get; set; } = "";

        /// <summary>
        /// The inverse kind of check on Notes: true only while Notes is the empty string, and
        /// whitespace makes it false.
        /// </summary>
        public bool NotesEmpty
        {
            get { return Notes.Length == 0; }
        }

        /// <summary>
        /// Reads the live count of Attachments on each access, so it tracks items added to or
        /// removed from the list later.
        /// </summary>
        public int AttachmentCount
        {
            get { return Attachments.Count; }
        }
    }

    /// <summary>
    /// Holds criteria for narrowing a set of drawings: approver names, whether voided and draft
    /// items are included, and free search text. Both flags default to false, and the list and the
    /// text default to empty.
    /// </summary>
    public sealed class SearchFilter
    {
        /// <summary>
        /// Starts as an empty list, never null, so callers can add names without creating the list
        /// first.
        /// </summary>
        public List<string> ApproverNames { get; set; } = new List<string>();

        public bool IncludeVoided { get; set; }

        public bool IncludeDrafts { get; set; }

        public string SearchText { get; set; } = "";

        /// <summary>
        /// True for any non-empty SearchText, including text made only of spaces, because only the
        /// length is checked.
        /// </summary>
        public bool HasSearchText
        {
            get { return SearchText.Length > 0; }
        }
    }

    /// <summary>
    /// Sums up one approver's reviews as a count, a total of rounds and a median time in hours.
    /// Names default to empty and the numbers to zero.
    /// </summary>
    public sealed class ApproverStats
    {
        public string ApproverName { get; set; } = "";

        public int ReviewCount { get; set; }

        public int RoundsTotal { get; set; }

        public double MedianHours { get; set; }
    }

    public sealed partial class InitiatorStats
    {
        /// <summary>
        /// Per-initiator figures: descriptive text, approved and rejected counts, activity and
        /// pending flags, a reason, and the drawing lists. None of these properties has an
        /// initializer, so each one must be assigned before the derived members below read it.
        /// </summary>
        public string Title { get; set; }

        public string Department { get; set; }

        public string Reference { get; set; }

        public string Subject { get; set; }

        public int ApprovedCount { get; set; }

        public int RejectedCount { get; set; }

        public bool IsActive { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Reads Reason.Length directly, so Reason must be set before this is read. As with the
        /// other flags here, whitespace counts as a reason.
        /// </summary>
        public bool HasReason
        {
            get { return Reason.Length > 0; }
        }

        public bool IsPending { get; set; }

        public List<string> Drawings { get; set; }

        public List<string> PendingDrawings { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// Counts Drawings at the moment of the call. PendingCount counts PendingDrawings on its
        /// own, so the two figures come from separate lists and are not tied to each other.
        /// </summary>
        public int DrawingCount
        {
            get { return Drawings.Count; }
        }

        public int PendingCount
        {
            get { return PendingDrawings.Count; }
        }
    }
}
