/*
 * Turns indented "id: value" text into the deserializer's token stream. Each line's leading
 * spaces, two per level, set a nesting level. Going one level deeper emits a PushObject before the
 * line's Field token, going shallower emits one PopObject per level closed, and a blank line or
 * the end of the text closes every open level. The id runs to the first colon and the value to the
 * first space, except that a value starting with '[' runs past spaces up to its closing ']'.
 * Errors are raised as YamlParsingException carrying the line and column of the read position.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RENMETIX
{
    /// <summary>
    /// The message already includes errorContext, line and position; these fields expose them
    /// separately.
    /// </summary>
    public sealed class YamlParsingException : Exception
    {
        public readonly string errorContext;
        public readonly int lineNumber;
        public readonly int linePosition;

        public YamlParsingException(string errorMsg, string errorContext, int lineNumber, int linePosition) : base(errorMsg)
        {
            this.lineNumber = lineNumber;
            this.linePosition = linePosition;
            this.errorContext = errorContext;
        }
    }

    /// <summary>
    /// Holds the whole input as one string that every token references. currentIdx and indentLevel
    /// persist across calls, so one reader tokenizes its text once.
    /// </summary>
    public class YamlReader : TextDeserializer.IReader
    {
        List<TextDeserializer.Token> tokens;
        int currentIdx;
        string text;
        int indentLevel;
        string errorContext;

        public YamlReader(Stream stream, string errorContext)
        {
            // The stream is read to its end at construction; StreamReader detects a byte order
            // mark and otherwise decodes as UTF-8.
            text = new StreamReader(stream).ReadToEnd();
            this.errorContext = errorContext;
        }

        public void ParseTokens(List<TextDeserializer.Token> tokens)
        {
            // Kept in a field so AddToken can reach it; the reference is dropped at the end.
            this.tokens = tokens;
            while(currentIdx < text.Length)
            {
                // Only ' ' counts as indentation; a tab ends this scan like any other character
                // and becomes part of the id.
                int whitespace = 0;
                bool endOfLine = false;
                bool onePastWhitespace = false;
                while (currentIdx < text.Length && !endOfLine && !onePastWhitespace)
                {
                    switch (text[currentIdx])
                    {
                        case ' ':
                            ++whitespace;
                            ++currentIdx;
                            break;
                        case '\n':
                            {
                                ++currentIdx;
                                endOfLine = true;
                                break;
                            }
                        default:
                            onePastWhitespace = true;
                            break;
                    }
                }
                // A line of only spaces counts as blank: all open levels close, so the next
                // non-blank line at indent 0 starts a new root.
                if (endOfLine)
                {
                    for (int i = 0; i < indentLevel; ++i)
                    {
                        AddToken(new TextDeserializer.Token { type = TextDeserializer.Token.Type.PopObject, idStartPos = currentIdx, valueStartPos = currentIdx, text = text });
                    }
                    indentLevel = 0;
                }
                else
                {
                    // Example: 4 spaces give level 2, while 3 spaces throw.
                    if (whitespace % 2 != 0)
                    {
                        throw CreateException("Whitespace must be a multiple of two.");
                    }
                    int newIndentLevel = whitespace / 2;
                    // Example: at level 1, a line with 6 spaces (level 3) throws, because at most
                    // one PushObject is emitted per line.
                    if (newIndentLevel > indentLevel + 1)
                    {
                        throw CreateException("Unexpected character ' '");
                    }
                    if (newIndentLevel == indentLevel + 1)
                    {
                        AddToken(new TextDeserializer.Token { type = TextDeserializer.Token.Type.PushObject, idStartPos = currentIdx, valueStartPos = currentIdx, text = text });
                    }
                    // Example: at level 2, a line with no indent emits two PopObject tokens before
                    // its Field token.
                    for (int i = newIndentLevel; i < indentLevel; ++i)
                    {
                        AddToken(new TextDeserializer.Token { type = TextDeserializer.Token.Type.PopObject, idStartPos = currentIdx, valueStartPos = currentIdx, text = text });
                    }
                    indentLevel = newIndentLevel;
                    var currentToken = new TextDeserializer.Token { type = TextDeserializer.Token.Type.Field, idStartPos = currentIdx, idLength = 0, valueStartPos = 0, valueLength = 0, text = text };
                    bool foundColon = false;
                    // The id is every character up to the first ':'. A space or line end before it
                    // is an error, and a ':' with no id before it is rejected.
                    while (currentIdx < text.Length && !foundColon)
                    {
                        switch (text[currentIdx])
                        {
                            case ' ':
                                throw CreateException($"Unexpected character {text[currentIdx]}");
                            case '\n':
                                throw CreateException("Unexpected end of line");
                            case ':':
                                {
                                    if (currentToken.idLength == 0)
                                    {
                                        throw CreateException($"Unexpected character {text[currentIdx]}");
                                    }
                                    ++currentIdx;
                                    foundColon = true;
                                    break;
                                }
                            default:
                                ++currentIdx;
                                ++currentToken.idLength;
                                break;
                        }
                    }
                    if (!foundColon)
                    {
                        throw CreateException("Did not find end of token. Expected character ':'");
                    }
                    // valueStartPos first points just past the colon, so an empty value still has
                    // a valid zero-length range there.
                    currentToken.valueStartPos = currentIdx;
                    currentToken.valueLength = 0;
                    bool validToken = false;
                    // Skips spaces and tabs after the colon. A ':' before the value starts is
                    // rejected, while one later inside the value is kept.
                    while (currentIdx < text.Length && !validToken)
                    {
                        switch (text[currentIdx])
                        {
                            case '\t':
                            case ' ':
                                ++currentIdx;
                                break;
                            case ':':
                                throw CreateException($"Unexpected character {text[currentIdx]}");
                            default:
                                validToken = true;
                                break;
                        }
                    }
                    // Check if we have an empty token.
                    if (currentIdx == text.Length)
                    {
                        // End of text right after the colon gives a Field with an empty value,
                        // which for a class field still creates the object.
                        AddToken(currentToken);
                    }
                    else if (validToken && text[currentIdx] == '\n')
                    {
                        // Empty value at line end; the newline is consumed here so the next line
                        // starts at its first character.
                        AddToken(currentToken);
                        ++currentIdx;
                    }
                    else
                    {
                        currentToken.valueStartPos = currentIdx;
                        // Example: for "[1, 2] " the value is "[1, 2]" with its inner space,
                        // ending at the first space after ']'. For "abc def" the value is "abc",
                        // and the trailing check below then rejects "def".
                        bool isArray = text[currentIdx] == '[';
                        bool foundArrayEnd = false;
                        bool valueValid = false;
                        while (currentIdx < text.Length && !valueValid)
                        {
                            switch (text[currentIdx])
                            {
                                case ' ':
                                    if (!isArray)
                                    {
                                        valueValid = true;
                                    }
                                    else if (foundArrayEnd)
                                    {
                                        valueValid = true;
                                    }
                                    else
                                    {
                                        ++currentToken.valueLength;
                                        ++currentIdx;
                                    }
                                    break;
                                case '\n':
                                    if (isArray && !foundArrayEnd)
                                    {
                                        throw CreateException("Expected ']' when parsing array values.");
                                    }
                                    valueValid = true;
                                    break;
                                default:
                                    if (text[currentIdx] == ']')
                                    {
                                        if (isArray)
                                        {
                                            foundArrayEnd = true;
                                        }
                                        ++currentToken.valueLength;
                                        ++currentIdx;
                                    }
                                    else
                                    {
                                        ++currentToken.valueLength;
                                        ++currentIdx;
                                    }
                                    break;
                            }
                        }
                        // Also catches an array left unclosed at the end of the text, which leaves
                        // the loop without reaching a newline.
                        if (isArray && !foundArrayEnd)
                        {
                            throw CreateException("Expected ']' when parsing array values.");
                        }
                        AddToken(currentToken);
                        bool foundTokenEnd = false;
                        // After the value only spaces and tabs are allowed before the line ends; any
                        // other character is an error.
                        while (currentIdx < text.Length && !foundTokenEnd)
                        {
                            switch (text[currentIdx])
                            {
                                case '\n':
                                    {
                                        ++currentIdx;
                                        foundTokenEnd = true;
                                        break;
                                    }
                                case '\t':
                                case ' ':
                                    ++currentIdx;
                                    break;
                                default:
                                    throw CreateException($"Unexpected character {text[currentIdx]}");
                            }
                        }
                    }
                }
            }
            // The end of the text closes the levels still open, so Push and Pop counts balance for
            // any input that parses without error.
            for (int i = 0; i < indentLevel; ++i)
            {
                AddToken(new TextDeserializer.Token { type = TextDeserializer.Token.Type.PopObject, idStartPos = currentIdx, valueStartPos = currentIdx, text = text });
            }
            tokens = null;
        }

        void AddToken(TextDeserializer.Token token)
        {
            tokens.Add(token);
        }

        public YamlParsingException CreateException(string error)
        {
            int line = 1;
            int line_start = 0;
            for (int i = 0; i < currentIdx; ++i)
            {
                if (text[i] == '\n')
                {
                    ++line;
                    line_start = i + 1;
                }
            }
            int position = currentIdx - line_start + 1;

            return new YamlParsingException($"{errorContext}({line},{position}): {error}", errorContext, line, position);
        }
    }
}
