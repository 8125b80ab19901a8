/// <summary>
/// Mutable holder for a name string and a Checksum; GetOwner and SetOwner read and write the
/// Checksum property named md5, with no checks.
/// </summary>
internal sealed class ReleaseHolder {
    private string name { get; set; }
    private Checksum md5 { get; set; }

    public ReleaseHolder() {
    }

    internal string GetName() {
        return this.name;
    }

    internal void SetName(string value) {
        this.name = value;
    }

    internal Checksum GetOwner() {
        return this.md5;
    }

    internal void SetOwner(Checksum value) {
        this.md5 = value;
    }
}
