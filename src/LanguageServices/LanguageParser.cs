/*
 * Splits source text into a flat list of tokens in text order, each with a start offset, its text
 * and a scope name, using the combined regex built by ProcessedLanguage. Parse walks the matches
 * one after another. Gaps between matches become "ShaderlabText". Words matched by the catch-all
 * word group become "ShaderlabKeyword" when they are in the keyword set, and text otherwise. Rule
 * matches go to ParseRuleMatchGroup, which re-runs that rule's own regex to split the match into
 * its numbered groups. AddNewTextIfNeeds merges consecutive plain text into one token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ShaderlabVSPro.LanguageServices
{
    public class LanguageParser
    {
        #region private Field

        private ProcessedLanguage language;

        #endregion

        #region Constructor

        public LanguageParser(ProcessedLanguage language)
        {
            this.language = language;
        }

        #endregion

        #region Method

        public List<Token> Parse(string code)
        {
            Match result = this.language.Regex.Match(code);
            int position = 0;
            var tokens = new List<Token>();

            while (result.Success)
            {
                // This is the text skipped since the previous match ended. For example, after a
                // match ending at 5, a match at 8 leaves the three characters at 5..7.
                string text = code.Substring(position, result.Index - position);
                if (!string.IsNullOrEmpty(text))
                {
                    AddNewTextIfNeeds(tokens, position, text);
                }

                string groupName = string.Empty;
                // Picks the first scope in ScopeMaps whose named group captured a non-empty value
                // in this match.
                foreach (KeyValuePair<string, Capture[]> scopeMap in language.ScopeMaps)
                {
                    if (result.Groups[scopeMap.Key].Length > 0)
                    {
                        groupName = scopeMap.Key;
                        break;
                    }
                }

                if (groupName == "ShaderlabText")
                {
                    // Unless the keyword is defined in the language's rule, we have to do this, or all the words will be highlighted.
                    string value = result.Groups[groupName].Value;
                    if (this.language.Keywords.Contains(value))
                    {
                        // A keyword is added as its own token, so it never merges with the text
                        // around it.
                        tokens.Add(CreateToken(result.Index, value, "ShaderlabKeyword"));
                    }
                    else
                    {
                        AddNewTextIfNeeds(tokens, result.Index, value);
                    }
                }
                else
                {
                    ParseRuleMatchGroup(code, tokens, result, groupName);
                }
                // The next gap starts right after this match; a match at 4 with length 3 moves
                // position to 7.
                position = result.Index + result.Length;
                result = result.NextMatch();
            }

            // Text after the last match is added as a new token rather than merged, so it can
            // directly follow another ShaderlabText token.
            string remainingText = code.Substring(position);
            if (!string.IsNullOrEmpty(remainingText))
            {
                tokens.Add(CreateToken(position, remainingText, "ShaderlabText"));
            }

            return tokens;
        }

        /// <summary>
        /// When the code reached this function, we are sure that an Rule is matched.
        /// Therefore instead of walking through colored scopes, group captures of
        /// rule language sections are walked through.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="tokens"></param>
        /// <param name="match"></param>
        private void ParseRuleMatchGroup(string code, List<Token> tokens, Match match, string scopeName)
        {
            // A null capture table, as for the word and operator scopes, turns the whole named
            // group into one token of that scope.
            Capture[] thisCaptures = language.ScopeMaps[scopeName];
            if (thisCaptures == null)
            {
                string value = match.Groups[scopeName].Value;
                tokens.Add(CreateToken(match.Index,
                                         value,
                                         scopeName));
            }
            else
            {
                int start = 0;
                // Only the matched text is searched again, so inner group indexes are relative to
                // the match and get match.Index added to become offsets in code.
                Match innerMatch = language.ScopeRegexes[scopeName].Match(match.Groups[scopeName].Value);

                // Group 0 is the whole match, so the walk starts at 1. Each group is paired with
                // the capture entry whose Index equals the group's number.
                for (int i = 1; i < innerMatch.Groups.Count; i++)
                {
                    Capture capture = null;

                    foreach (Capture tmpCapture in thisCaptures)
                    {
                        if (tmpCapture.Index == i)
                        {
                            capture = tmpCapture;
                            break;
                        }
                    }

                    Group group = innerMatch.Groups[i];
                    // An optional group that took no part in the match has no place in the text.
                    if (!group.Success)
                    {
                        continue;
                    }

                    // Text between the previous group and this one becomes plain text. With start
                    // 0 and a group at 3, the three characters from match.Index are emitted.
                    if (group.Index > start)
                    {
                        AddNewTextIfNeeds(tokens,
                                            match.Index + start,
                                            code.Substring(start + match.Index, group.Index - start));
                    }

                    // A group without a capture entry has no scope of its own and may merge into
                    // the preceding text token.
                    if (capture == null)
                    {
                        AddNewTextIfNeeds(tokens,
                                            group.Index + match.Index,
                                            group.Value);
                    }
                    else
                    {
                        tokens.Add(CreateToken(group.Index + match.Index,
                                                    group.Value,
                                                    capture.Scope));
                    }
                    // start marks the end of the last emitted group, measured from the start of
                    // the match.
                    start = group.Index + group.Length;
                }

                // Characters after the last group are emitted as text. In a 10-character match
                // whose last group ends at 8, the last 2 characters are emitted.
                if (start < match.Length)
                {
                    AddNewTextIfNeeds(tokens,
                                            start + match.Index,
                                            code.Substring(start + match.Index,
                                                            match.Length - start));
                }

            }
        }

        /// <summary>
        /// Appends plain text, extending the last token instead when it is already ShaderlabText;
        /// the merged token keeps the earlier offset. Text "ab" at 0 followed by " " at 2 gives one
        /// token "ab " at offset 0.
        /// </summary>
        private void AddNewTextIfNeeds(List<Token> tokens, int offset, string text)
        {
            var count = tokens.Count;
            if (count == 0)
            {
                tokens.Add(CreateToken(offset, text, "ShaderlabText"));
            }
            else
            {
                var lastToken = tokens[count - 1];
                if (lastToken.scope == "ShaderlabText")
                {
                    lastToken.text += text;
                    tokens[count - 1] = lastToken;
                }
                else
                {
                    tokens.Add(CreateToken(offset, text, "ShaderlabText"));
                }
            }

        }

        private Token CreateToken(int offset, string text, string scope)
        {
            return new Token()
            {
                offset = offset,
                text = text,
                scope = scope
            };
        }

        #endregion
    }
}
