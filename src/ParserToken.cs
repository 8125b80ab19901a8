/*
 * Parser token kinds numbered upward from 65536, and a member record holding reflection info, a
 * field flag and a type.
 */
using System;
using System.Reflection;

internal enum ParserToken {
    None = 65536,
    Number,
    True,
    False,
    Null,
    CharSeq,
    Char,
    Text,
    Object,
    ObjectPrime,
    Pair,
    PairRest,
    Array,
    ArrayPrime,
    Value,
    ValueRest,
    String,
    End,
    Epsilon
}
internal struct PropertyMetadata {
    public MemberInfo Info;
    public bool IsField;
    public Type Type;
}
