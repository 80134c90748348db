using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>十応表の1行（種別・観察事項・対応する八卦）。</summary>
public sealed record TenResponseEntry(string Kind, string Observation, Trigram8 Trigram);
