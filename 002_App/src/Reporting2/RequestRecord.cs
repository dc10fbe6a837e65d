/*
 * Holds one request's fields behind explicit get/set method pairs that do no validation, so any
 * value, null included, is stored as passed. The string fields start from
 * StringDecoder.GetString18(), the two timestamps start null and the score starts at -1. Unlike
 * the other classes here, it carries no JSON attributes.
 */
using Resources;

namespace Reporting2;

public sealed class RequestRecord
{
    private string _token = StringDecoder.GetString18();
    private string _name = StringDecoder.GetString18();
    /// <summary>
    /// -1 stays the score until SetScore is called, and GetScore cannot tell it apart from a score
    /// explicitly set to -1.
    /// </summary>
    private double _score = -1;
    private string _code = StringDecoder.GetString18();
    private string _label = StringDecoder.GetString18();
    private string _key = StringDecoder.GetString18();
    private string _source = StringDecoder.GetString18();
    /// <summary>
    /// Both timestamps are nullable and start null, and nothing here requires Finished to come
    /// after Started.
    /// </summary>
    private DateTime? _started;
    private DateTime? _finished;
    private string _owner = StringDecoder.GetString18();
    private string _reference = StringDecoder.GetString18();
    private string _note = StringDecoder.GetString18();

    public string GetToken() => _token;
    public void SetToken(string value) => _token = value;
    public string GetName() => _name;
    public void SetName(string value) => _name = value;
    public double GetScore() => _score;
    public void SetScore(double value) => _score = value;
    public string GetCode() => _code;
    public void SetCode(string value) => _code = value;
    public string GetLabel() => _label;
    public void SetLabel(string value) => _label = value;
    public string GetKey() => _key;
    public void SetKey(string value) => _key = value;
    public string GetSource() => _source;
    public void SetSource(string value) => _source = value;
    public DateTime? GetStarted() => _started;
    public void SetStarted(DateTime? value) => _started = value;
    public DateTime? GetFinished() => _finished;
    public void SetFinished(DateTime? value) => _finished = value;
    public string GetOwner() => _owner;
    public void SetOwner(string value) => _owner = value;
    public string GetReference() => _reference;
    public void SetReference(string value) => _reference = value;
    public string GetNote() => _note;
    public void SetNote(string value) => _note = value;
}
