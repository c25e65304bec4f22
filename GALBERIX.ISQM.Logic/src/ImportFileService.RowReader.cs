/*
 * Builds one import object from one spreadsheet row. For each column header it finds a matching
 * public property on the object that ResolveObjectType returns for the sheet, converts the cell
 * text and assigns it. Dates, owner, tester and reviewer email lists, standard citations,
 * enum-coded choices, occurrence, effect and risk lookups, and name relationships each have their
 * own branch; other headers fall through to a generic Convert.ChangeType. Bad cell data does not
 * stop the row: a localized message is appended to the service's _importValidationAnomalyLog and
 * the partly filled object is still returned. State lasts between calls: rowIndex advances,
 * _foundUsers caches resolved emails, and _importItemNames collects item names that later
 * relationship checks read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;

namespace GALBERIX.ISQM.Logic
{
    public partial class ImportFileService : IImportFileService
    {
        private sealed partial class RowReader
        {
            /// <summary>
            /// Reads one row, whose keys are the sheet's column headers, into a freshly resolved
            /// import item and returns it. The caller's dictionary can be changed: an approved
            /// boolean cell is overwritten with a bool before later branches read it. Each call
            /// also adds entries to the service's anomaly log, user cache and item-name map, so the
            /// order of calls across rows and sheets affects what later rows can resolve.
            /// </summary>
            internal object ReadRow(Dictionary<string, object> row)
            {
                // rowIndex is advanced before any message is built. Every "rowIndex + 1" below
                // therefore uses the advanced counter, and ValidateCellData and
                // ValidateNameRelationship receive the advanced value as well.
                int currentRowIndex = rowIndex;
                rowIndex = currentRowIndex + 1;
                // The object to fill depends only on the sheet, not on the row. Its public
                // properties are the only targets that the header matching below can find.
                object importItem = sheetClosure.importClosure.importFileService.ResolveObjectType(sheetClosure.sheet);
                // properties is null only when no object was resolved. Every non-blank header
                // below searches this list, so any sheet with headers needs ResolveObjectType to
                // return an object.
                List<PropertyInfo> properties = importItem != null ? importItem.GetType().GetProperties().ToList() : null;

                // Headers are processed in the order of the columns list. The boolean block runs
                // first on its own. After it, exactly one branch of the following if/else-if chain
                // handles the header, chosen first by DateTime property type and then by header
                // text.
                foreach (string columnName in columns)
                {
                    // Blank headers are skipped before row[columnName] is read, so such columns
                    // are ignored whatever their cells hold.
                    if (GenericExtensions.IsNullOrWhiteSpace<string>(columnName))
                    {
                        continue;
                    }

                    // A header matches a property when both names are equal, ignoring case, after
                    // RemoveAllWhitespace is applied to each and every "(s)" is removed from the
                    // header. For example, "Response Type" is meant to meet a property named
                    // ResponseType. property stays null when nothing matches, and several branches
                    // below then look up their target by a fixed name instead.
                    PropertyInfo property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>(columnName).Replace("(s)", string.Empty), StringComparison.OrdinalIgnoreCase));
                    // hasValue is taken from the original cell and is not recomputed after the
                    // boolean rewrite below, so later branches see the emptiness of the text as it
                    // was read.
                    bool hasValue = !GenericExtensions.IsNullOrWhiteSpace<object>(row[columnName]);

                    // This check is made before the branch chain and does not end the header's
                    // handling. A bool-typed property still goes on to a named branch or to the
                    // generic conversion at the end.
                    if (property?.PropertyType == typeof(bool))
                    {
                        // The cell text is compared, ignoring case under the invariant culture,
                        // with each entry of _approvedBooleanValues. Only an approved text is
                        // rewritten to a bool here.
                        if (sheetClosure.importClosure.importFileService._approvedBooleanValues.Any(x => x.Equals(row[columnName].ToString(), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Only the exact text "1", or "yes" in any case, becomes true. Every
                            // other approved text becomes false, so for example "YES" gives true
                            // and "0" gives false. The generic Convert.ChangeType later receives a
                            // bool rather than the text.
                            row[columnName] = row[columnName].ToString().Equals("1") || row[columnName].ToString().Equals("yes", StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            // An unapproved text is only logged. The cell keeps its original text,
                            // so a later branch or conversion still receives it unchanged.
                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_VALUE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                        }
                    }

                    // Both DateTime and nullable DateTime properties take this branch. Because it
                    // heads the else-if chain, date columns never reach the name-specific branches
                    // or the generic conversion.
                    if (property?.PropertyType == typeof(DateTime?) || property?.PropertyType == typeof(DateTime))
                    {
                        // An empty cell in any header containing "Identification date" is logged
                        // as an invalid date and nothing is assigned. Cell validation is skipped
                        // for that column in that case.
                        if (columnName.Contains("Identification date", StringComparison.OrdinalIgnoreCase) && !hasValue)
                        {
                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_DATE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                        }
                        else
                        {
                            // For other date columns ValidateCellData runs before the parsed value
                            // is assigned. It therefore sees whatever the property held on the
                            // freshly resolved item, not the cell's date.
                            sheetClosure.importClosure.importFileService.ValidateCellData(importItem, property, sheetClosure.sheet, columnName, rowIndex);
                            if (!hasValue)
                            {
                                // An empty date cell in any other column leaves the property at
                                // its current value and raises no date message of its own.
                                continue;
                            }

                            // DateTime.TryParse uses the current culture, so the same cell text
                            // can parse differently depending on where the import runs. When
                            // parsing fails, parsedDate is DateTime.MinValue and isValidDate is
                            // false.
                            bool isValidDate = DateTime.TryParse(row[columnName].ToString(), out DateTime parsedDate);
                            // The two bounds are parsed from the DATE_SQL_MIN and DATE_SQL_MAX
                            // constants on every date cell. If either fails to parse, its out
                            // variable is left at default(DateTime).
                            DateTime.TryParse(DATE_SQL_MIN, out DateTime minDate);
                            DateTime.TryParse(DATE_SQL_MAX, out DateTime maxDate);
                            // IsWithinRange is given the parsed date and the two bounds. A text
                            // that parses but falls outside them gets the same invalid-date
                            // message as unparsable text.
                            bool isDateInRange = GenericExtensions.IsWithinRange(parsedDate, minDate, maxDate);
                            if (!isValidDate || !isDateInRange)
                            {
                                // Only valid, in-range dates get past this point. Neither a text
                                // that fails to parse nor an out-of-range date is assigned to the
                                // property.
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_DATE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            }
                            else if (columnName.Contains("Due Date", StringComparison.OrdinalIgnoreCase))
                            {
                                // A due date later than the evaluation period end is logged as a
                                // conflict. Due dates within the period are assigned to the
                                // property.
                                if (GenericExtensions.ToDateTime<string>(row[columnName].ToString()) > sheetClosure.importClosure.importFileService._evaluationPeriod.EndDate)
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_DUE_DATE_CONFLICT, sheetClosure.sheet.TableName, columnName, rowIndex + 1, StringExtensions.ToSentence(row[columnName].ToString(), false), sheetClosure.importClosure.importFileService._evaluationPeriod.EndDate.ToShortDateString()]);
                                else
                                    property.SetValue(importItem, parsedDate);
                            }
                            else
                            {
                                // Every other in-range date column is assigned the value parsed
                                // above, with no comparison against the evaluation period.
                                property.SetValue(importItem, parsedDate);
                            }
                        }
                    }
                    else if (columnName.Equals("Owner Email(s)", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Owners", StringComparison.OrdinalIgnoreCase))
                    {
                        // Both "Owner Email(s)" and "Owners" headers write to the property whose
                        // name is Owners once whitespace is removed. First throws if the item type
                        // has no such property, so only sheets whose items have it may carry these
                        // headers.
                        property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("Owners", StringComparison.OrdinalIgnoreCase));
                        // Owners are given as a list separated by ";". For example, "*a@x;b@x"
                        // yields two entries, the first of them marked as primary.
                        List<string> ownerEmails = GenericExtensions.ParseSeparatedValuesToList<object>(row[columnName], ";");
                        // The list is built fresh for each row and assigned even when the cell is
                        // empty, so an empty cell clears Owners to an empty list.
                        List<NewOwner> newOwners = new List<NewOwner>();
                        if (hasValue)
                        {
                            foreach (string ownerEmail in ownerEmails)
                            {
                                string importEmail = ownerEmail.Trim();
                                // A leading "*" after trimming marks a primary owner. The blank
                                // check comes first so that indexing [0] is never done on an empty
                                // entry.
                                bool isPrimaryOwner = !GenericExtensions.IsNullOrWhiteSpace<string>(importEmail) && importEmail.Trim()[0].Equals('*');
                                if (isPrimaryOwner)
                                {
                                    string trimmedEmail = importEmail.Trim();
                                    // The "*" is dropped: "*a@x" becomes "a@x", which is what the
                                    // cache lookup and ValidateUserInFile then receive.
                                    importEmail = trimmedEmail.Substring(1, trimmedEmail.Length - 1);
                                }

                                // _foundUsers maps email to user ID text and is matched here
                                // ignoring case. When nothing matches, FirstOrDefault returns a
                                // default pair whose Key and Value are null.
                                KeyValuePair<string, string> foundUserEntry = sheetClosure.importClosure.importFileService._foundUsers.FirstOrDefault(foundUser => foundUser.Key.Equals(importEmail.Trim(), StringComparison.OrdinalIgnoreCase));
                                string foundEmail = foundUserEntry.Key;
                                string foundUserID = foundUserEntry.Value;
                                // A cached email is turned into a NewOwner only if its ID is not
                                // already in this row's list. The else branch runs both when the
                                // email is not cached and when its user is already listed.
                                if (!GenericExtensions.IsNullOrWhiteSpace<string>(foundEmail) && !newOwners.Any(owner => owner.UserID.Equals(GenericExtensions.ToGuid<string>(foundUserID))))
                                {
                                    newOwners.Add(new NewOwner
                                    {
                                        UserID = GenericExtensions.ToGuid<string>(foundUserID),
                                        IsPrimary = isPrimaryOwner
                                    });
                                }
                                else
                                {
                                    // ValidateUserInFile returns the users found for the email. An
                                    // empty result is reported as a user-not-found message naming
                                    // the email, and no owner is added.
                                    List<User> ownerUsers = sheetClosure.importClosure.importFileService.ValidateUserInFile(importEmail);
                                    if (GenericExtensions.IsZero<int>(ownerUsers.Count))
                                    {
                                        sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_USER_NOT_FOUND, importEmail, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                    }
                                    else
                                    {
                                        // Only the first returned user is used. Its email and ID
                                        // are then added to _foundUsers, so later rows and sheets
                                        // that name the same email resolve from the cache.
                                        User ownerUser = ownerUsers.First();
                                        newOwners.Add(new NewOwner
                                        {
                                            UserID = ownerUser.UserID,
                                            IsPrimary = isPrimaryOwner
                                        });
                                        // The guard prevents adding a key that is already present,
                                        // because the email returned for the user can differ from
                                        // the text in the cell and may already be cached.
                                        if (!sheetClosure.importClosure.importFileService._foundUsers.ContainsKey(ownerUser.Email))
                                            sheetClosure.importClosure.importFileService._foundUsers.Add(ownerUser.Email, ownerUser.UserID.ToString());
                                    }
                                }
                            }

                            // All returns true for an empty list. A non-empty cell whose emails
                            // all failed to resolve therefore also gets the no-primary-owner
                            // message, as does a list with no "*" entry.
                            if (newOwners.All(owner => !owner.IsPrimary))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_NO_PRIMARY_OWNER, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                        }

                        // Validation runs after assignment here, unlike the date branch, so
                        // ValidateCellData sees this row's owners list.
                        property.SetValue(importItem, newOwners);
                        sheetClosure.importClosure.importFileService.ValidateCellData(importItem, property, sheetClosure.sheet, columnName, rowIndex);
                    }
                    else if (columnName.Equals("Tester Email(s)", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Testers", StringComparison.OrdinalIgnoreCase))
                    {
                        // Testers follow the owner flow, but a "*" prefix is not allowed. The
                        // property is found by the fixed name Testers, and First throws if the
                        // item has none.
                        property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("Testers", StringComparison.OrdinalIgnoreCase));
                        List<string> testerEmails = GenericExtensions.ParseSeparatedValuesToList<object>(row[columnName], ";");
                        List<NewUser> newTesters = new List<NewUser>();
                        if (hasValue)
                        {
                            foreach (string email in testerEmails)
                            {
                                // A tester marked with "*" gets the not-primary message and is
                                // skipped entirely, so it is neither looked up nor added.
                                bool isMarkedPrimary = !GenericExtensions.IsNullOrWhiteSpace<string>(email) && email.Trim()[0].Equals('*');
                                if (isMarkedPrimary)
                                {
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_NOT_PRIMARY, sheetClosure.sheet.TableName, columnName, rowIndex + 1, email]);
                                }
                                else
                                {
                                    // The cache key is compared with the trimmed email.
                                    // ValidateUserInFile below, however, receives the email
                                    // exactly as it was split from the cell.
                                    KeyValuePair<string, string> foundUserEntry = sheetClosure.importClosure.importFileService._foundUsers.FirstOrDefault(foundUser => foundUser.Key.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase));
                                    string foundEmail = foundUserEntry.Key;
                                    string foundUserID = foundUserEntry.Value;
                                    if (!GenericExtensions.IsNullOrWhiteSpace<string>(foundEmail) && !newTesters.Any(tester => tester.UserID.Equals(GenericExtensions.ToGuid<string>(foundUserID))))
                                    {
                                        newTesters.Add(new NewUser
                                        {
                                            UserID = GenericExtensions.ToGuid<string>(foundUserID)
                                        });
                                    }
                                    else
                                    {
                                        List<User> testerUsers = sheetClosure.importClosure.importFileService.ValidateUserInFile(email);
                                        if (GenericExtensions.IsZero<int>(testerUsers.Count))
                                        {
                                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_USER_NOT_FOUND, email, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                        }
                                        else
                                        {
                                            User testerUser = testerUsers.First();
                                            // Testers carry only a UserID; there is no primary
                                            // flag for them.
                                            newTesters.Add(new NewUser
                                            {
                                                UserID = testerUser.UserID
                                            });
                                            // A resolved tester is cached the same way as an
                                            // owner, so the owner, tester and reviewer columns all
                                            // share one _foundUsers dictionary.
                                            if (!sheetClosure.importClosure.importFileService._foundUsers.ContainsKey(testerUser.Email))
                                                sheetClosure.importClosure.importFileService._foundUsers.Add(testerUser.Email, testerUser.UserID.ToString());
                                        }
                                    }
                                }
                            }
                        }

                        property.SetValue(importItem, newTesters);
                        sheetClosure.importClosure.importFileService.ValidateCellData(importItem, property, sheetClosure.sheet, columnName, rowIndex);
                    }
                    else if (columnName.Equals("Reviewer Email(s)", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Reviewers", StringComparison.OrdinalIgnoreCase))
                    {
                        // Reviewers use the same lookup as testers. Two differences follow: an
                        // empty cell is reported as a required value missing, and this branch does
                        // not call ValidateCellData.
                        List<string> reviewerEmails = GenericExtensions.ParseSeparatedValuesToList<object>(row[columnName], ";");
                        List<NewUser> newReviewers = new List<NewUser>();
                        if (hasValue)
                        {
                            foreach (string email in reviewerEmails)
                            {
                                // As with testers, a "*"-prefixed reviewer is reported and not
                                // added.
                                bool isMarkedPrimary = !GenericExtensions.IsNullOrWhiteSpace<string>(email) && email.Trim()[0].Equals('*');
                                if (isMarkedPrimary)
                                {
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_NOT_PRIMARY, sheetClosure.sheet.TableName, columnName, rowIndex + 1, email]);
                                }
                                else
                                {
                                    KeyValuePair<string, string> foundUserEntry = sheetClosure.importClosure.importFileService._foundUsers.FirstOrDefault(foundUser => foundUser.Key.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase));
                                    string foundEmail = foundUserEntry.Key;
                                    string foundUserID = foundUserEntry.Value;
                                    if (!GenericExtensions.IsNullOrWhiteSpace<string>(foundEmail) && !newReviewers.Any(reviewer => reviewer.UserID.Equals(GenericExtensions.ToGuid<string>(foundUserID))))
                                    {
                                        newReviewers.Add(new NewUser
                                        {
                                            UserID = GenericExtensions.ToGuid<string>(foundUserID)
                                        });
                                    }
                                    else
                                    {
                                        List<User> reviewerUsers = sheetClosure.importClosure.importFileService.ValidateUserInFile(email);
                                        if (GenericExtensions.IsZero<int>(reviewerUsers.Count))
                                        {
                                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_USER_NOT_FOUND, email, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                        }
                                        else
                                        {
                                            User reviewerUser = reviewerUsers.First();
                                            newReviewers.Add(new NewUser
                                            {
                                                UserID = reviewerUser.UserID
                                            });
                                            if (!sheetClosure.importClosure.importFileService._foundUsers.ContainsKey(reviewerUser.Email))
                                                sheetClosure.importClosure.importFileService._foundUsers.Add(reviewerUser.Email, reviewerUser.UserID.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This is the only email column that treats an empty cell as an error.
                            // Owners and testers accept an empty list.
                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_REQUIRED_VALUE_MISSING, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                        }

                        // The Reviewers property is looked up after the loop and is assigned even
                        // when it is empty or every email failed.
                        property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("Reviewers", StringComparison.OrdinalIgnoreCase));
                        property.SetValue(importItem, newReviewers);
                    }
                    else if (columnName.Equals("Standard:Citation", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Standard Citations", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each ";"-separated entry has the form "standard:citation". For example,
                        // "A:x;A:y;B" gives a reference to A twice, one citation named "x, y" for
                        // A, and a reference to B with no citation.
                        List<string> standardCitations = GenericExtensions.ParseSeparatedValuesToList<object>(row[columnName], ";");
                        List<NewStandardReference> newStandardReferences = new List<NewStandardReference>();
                        List<NewCitation> newCitations = new List<NewCitation>();
                        standardCitations.ForEach(standardCitation =>
                        {
                            // The split is on ":". Only the first and last parts are used, so
                            // "A:x:y" gives standard "A" and citation "y".
                            List<string> citationParts = GenericExtensions.ParseSeparatedValuesToList<string>(standardCitation.ToString(), ":");
                            string parsedStandardName = citationParts.First();
                            // When there is no ":", Last equals First and the citation is empty.
                            // This also happens when both parts are the same text, as in "A:A".
                            string citationName = citationParts.Last().Equals(citationParts.First()) ? string.Empty : citationParts.Last();
                            // The standard name is matched with the default string Equals, which
                            // is case-sensitive, against the preloaded _foundStandards.
                            Standard standard = sheetClosure.importClosure.importFileService._foundStandards.FirstOrDefault(x => x.Name.Equals(parsedStandardName));
                            if (GenericExtensions.IsNull<Standard>(standard))
                            {
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_STANDARD, sheetClosure.sheet.TableName, columnName, rowIndex + 1, parsedStandardName]);
                                // Returning from the lambda skips only this entry; the ForEach
                                // goes on to the next one.
                                return;
                            }

                            // A reference is added for every entry whose standard is found.
                            // Repeated standards in one cell therefore add repeated references
                            // with the same ID.
                            newStandardReferences.Add(new NewStandardReference
                            {
                                ID = standard.ID
                            });
                            // An entry that names only a standard adds a reference but no
                            // citation.
                            if (GenericExtensions.IsNullOrWhiteSpace<string>(citationName))
                                return;

                            if (newCitations.Any(newCitation => newCitation.StandardID.Equals(standard.ID)))
                            {
                                NewCitation existingCitation = newCitations.First(newCitation => newCitation.StandardID.Equals(standard.ID));
                                // A second citation for the same standard is appended to the first
                                // with ", " instead of adding another NewCitation. This keeps
                                // exactly one citation per standard ID.
                                existingCitation.Name = existingCitation.Name + ", " + citationName;
                            }
                            else
                            {
                                newCitations.Add(new NewCitation
                                {
                                    Name = citationName,
                                    StandardID = standard.ID
                                });
                            }
                        });

                        // Citations is only assigned when at least one citation was parsed, so a
                        // cell that names only standards leaves that property as it was.
                        if (!GenericExtensions.IsZero<int>(newCitations.Count))
                        {
                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("Citations", StringComparison.OrdinalIgnoreCase));
                            property?.SetValue(importItem, newCitations);
                        }

                        // Standards is always assigned, even as an empty list, and is the property
                        // passed to ValidateCellData for this column.
                        property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("Standards", StringComparison.OrdinalIgnoreCase));
                        property?.SetValue(importItem, newStandardReferences);
                        sheetClosure.importClosure.importFileService.ValidateCellData(importItem, property, sheetClosure.sheet, columnName, rowIndex);
                    }
                    else if (columnName.Equals("Type of Response", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Response Type", StringComparison.OrdinalIgnoreCase))
                    {
                        property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("ResponseType", StringComparison.OrdinalIgnoreCase));
                        // Enum.TryParse ignores case and also accepts numeric text. An empty or
                        // unknown value is logged, because this branch has no hasValue check; a
                        // parsed value is stored as its int.
                        if (!Enum.TryParse(typeof(ResponseTypeEnum), row[columnName].ToString(), true, out object responseType))
                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_RESPONSE_TYPE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                        else
                            property?.SetValue(importItem, (int)responseType);
                    }
                    else
                    {
                        // Both header spellings compare equal when case is ignored. Unlike the
                        // branches above, this one is a plain if, so text that neither of its
                        // inner cases handles falls through to the checks below.
                        if (columnName.Equals("Possibility of Occurrence", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Possibility Of Occurrence", StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty cell, or an import without complex risks, skips the column
                            // entirely, so nothing is assigned or validated.
                            if (!hasValue || !sheetClosure.importClosure.hasComplexRisks)
                            {
                                continue;
                            }

                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("PossibilityOfOccurrence", StringComparison.OrdinalIgnoreCase));
                            // Digit-only text is taken as the type number. It is logged when
                            // outside 0 to 9 or when no non-deleted occurrence has that type, yet
                            // the number is assigned either way. For example, "3" sets 3 whether
                            // or not type 3 exists.
                            if (row[columnName].ToString().All(char.IsDigit))
                            {
                                if (!GenericExtensions.IsWithinRange<int>(GenericExtensions.ToInt32<object>(row[columnName]), 0, 9) || GenericExtensions.IsNull<PossibilityOfOccurrence>(sheetClosure.importClosure.importFileService._foundPossibilityOfOccurrences.FirstOrDefault(occurrence => (int)occurrence.Type == GenericExtensions.ToInt32<object>(row[columnName]) && !occurrence.IsDeleted)))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_OCCURRENCE_TYPE, row[columnName], sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                property?.SetValue(importItem, Convert.ChangeType(GenericExtensions.ToInt32<object>(row[columnName]), property.PropertyType));
                                continue;
                            }

                            // Text containing any letter is matched by name, ignoring case. A
                            // match sets both the ID property and the type number, while a miss
                            // only logs.
                            if (row[columnName].ToString().Any(char.IsLetter))
                            {
                                PossibilityOfOccurrence possibilityOfOccurrence = sheetClosure.importClosure.importFileService._foundPossibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Name.Equals(row[columnName].ToString(), StringComparison.OrdinalIgnoreCase));
                                if (GenericExtensions.IsNull<PossibilityOfOccurrence>(possibilityOfOccurrence))
                                {
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_OCCURRENCE_TYPE, row[columnName], sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                }
                                else
                                {
                                    properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("PossibilityOfOccurrenceID", StringComparison.OrdinalIgnoreCase)).SetValue(importItem, possibilityOfOccurrence.ID);
                                    property?.SetValue(importItem, Convert.ChangeType((int)possibilityOfOccurrence.Type, property.PropertyType));
                                }

                                // Text with neither only digits nor any letter, such as "2.5",
                                // does not reach this continue. It falls through with property set
                                // to PossibilityOfOccurrence and ends in the generic conversion at
                                // the bottom.
                                continue;
                            }
                        }

                        // Significance of Effect mirrors Possibility of Occurrence: it is skipped
                        // when empty or without complex risks, digits give a type number, and
                        // letters are looked up by name.
                        if (columnName.Equals("Significance of Effect", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Significance Of Effect", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!hasValue || !sheetClosure.importClosure.hasComplexRisks)
                            {
                                continue;
                            }

                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("SignificanceOfEffect", StringComparison.OrdinalIgnoreCase));
                            // Digit-only text is range-checked against 0 to 9 and against the
                            // non-deleted effects, and it is assigned even when that check logs.
                            if (row[columnName].ToString().All(char.IsDigit))
                            {
                                if (!GenericExtensions.IsWithinRange<int>(GenericExtensions.ToInt32<object>(row[columnName]), 0, 9) || GenericExtensions.IsNull<SignificanceOfEffect>(sheetClosure.importClosure.importFileService._foundSignificanceOfEffects.FirstOrDefault(effect => (int)effect.Type == GenericExtensions.ToInt32<object>(row[columnName]) && !effect.IsDeleted)))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_EFFECT_TYPE, row[columnName], sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                property?.SetValue(importItem, Convert.ChangeType(GenericExtensions.ToInt32<object>(row[columnName]), property.PropertyType));
                                continue;
                            }

                            // A name match sets SignificanceOfEffectID and the effect's type. Text
                            // of neither kind falls through to the generic conversion with
                            // property set to SignificanceOfEffect.
                            if (row[columnName].ToString().Any(char.IsLetter))
                            {
                                SignificanceOfEffect significanceOfEffect = sheetClosure.importClosure.importFileService._foundSignificanceOfEffects.FirstOrDefault(effect => effect.Name.Equals(row[columnName].ToString(), StringComparison.OrdinalIgnoreCase));
                                if (GenericExtensions.IsNull<SignificanceOfEffect>(significanceOfEffect))
                                {
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_EFFECT_TYPE, row[columnName], sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                }
                                else
                                {
                                    properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("SignificanceOfEffectID", StringComparison.OrdinalIgnoreCase)).SetValue(importItem, significanceOfEffect.ID);
                                    property?.SetValue(importItem, Convert.ChangeType((int)significanceOfEffect.Type, property.PropertyType));
                                }

                                continue;
                            }
                        }

                        // The risk level has no hasValue check, so an empty cell finds no level
                        // and is logged as an invalid risk level.
                        if (columnName.Equals("Risk Level", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Risk level", StringComparison.OrdinalIgnoreCase))
                        {
                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("RiskLevelID", StringComparison.OrdinalIgnoreCase));
                            // Levels are matched by name, ignoring case, against the preloaded
                            // _foundRiskLevels, and the level's ID is what gets stored.
                            RiskLevel riskLevel = sheetClosure.importClosure.importFileService._foundRiskLevels.FirstOrDefault(level => level.Name.Equals(row[columnName].ToString(), StringComparison.OrdinalIgnoreCase));
                            if (GenericExtensions.IsNull<RiskLevel>(riskLevel))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_RISK_LEVEL, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            else
                                property?.SetValue(importItem, riskLevel?.ID);
                        }
                        else if (columnName.Equals("Residual Risk Level", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Residual Risk level", StringComparison.OrdinalIgnoreCase))
                        {
                            // Unlike the risk level, an empty residual risk level is optional and
                            // leaves the property untouched.
                            if (!hasValue)
                            {
                                continue;
                            }

                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("ResidualRiskLevelID", StringComparison.OrdinalIgnoreCase));
                            RiskLevel residualRiskLevel = sheetClosure.importClosure.importFileService._foundRiskLevels.FirstOrDefault(level => level.Name.Equals(row[columnName].ToString(), StringComparison.OrdinalIgnoreCase));
                            if (GenericExtensions.IsNull<RiskLevel>(residualRiskLevel))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_RESIDUAL_RISK_LEVEL, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            else
                                property?.SetValue(importItem, residualRiskLevel?.ID);
                        }
                        else if (columnName.Equals("Manual or Automated", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Automation Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!hasValue)
                            {
                                continue;
                            }

                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("AutomationType", StringComparison.OrdinalIgnoreCase));
                            // Whitespace and "-" are removed before parsing, so text such as "Semi
                            // - Auto" is tried as "SemiAuto", ignoring case. The enum value is
                            // stored as an int.
                            if (!Enum.TryParse(typeof(AutomationTypeEnum), GenericExtensions.RemoveAllWhitespace<object>(row[columnName]).Replace("-", string.Empty), true, out object automationType))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_AUTOMATION_TYPE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            else
                                property?.SetValue(importItem, (int)automationType);
                        }
                        else if (columnName.Equals("Preventative or Detective", StringComparison.OrdinalIgnoreCase) || columnName.Equals("Prevention Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!hasValue)
                            {
                                continue;
                            }

                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("PreventionType", StringComparison.OrdinalIgnoreCase));
                            // The prevention type is parsed from the raw cell text, with no
                            // whitespace or hyphen removal, ignoring case.
                            if (!Enum.TryParse(typeof(PreventionTypeEnum), row[columnName].ToString(), true, out object preventionType))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_PREVENTION_TYPE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            else
                                property?.SetValue(importItem, (int)preventionType);
                        }
                        else if (columnName.Equals("Is this a specified response?", StringComparison.OrdinalIgnoreCase))
                        {
                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("IsSpecificResponse", StringComparison.OrdinalIgnoreCase));
                            // Any text other than "yes" or "no", an empty cell included, is logged
                            // as a required value missing.
                            if (!row[columnName].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) && !row[columnName].ToString().Equals("no", StringComparison.OrdinalIgnoreCase))
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_REQUIRED_VALUE_MISSING, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            // The property is still assigned after a logged value. Only "yes"
                            // gives true, so "Y" is logged and stored as false.
                            bool isSpecificResponse = row[columnName].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase);
                            property?.SetValue(importItem, isSpecificResponse);
                        }
                        else if (columnName.Equals("Will this test be self-monitored?", StringComparison.OrdinalIgnoreCase))
                        {
                            property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("SelfMonitored", StringComparison.OrdinalIgnoreCase));
                            // Any text other than "yes", an empty cell included, is stored as
                            // false without a message.
                            bool isSelfMonitored = row[columnName].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase);
                            property?.SetValue(importItem, isSelfMonitored);
                        }
                        else
                        {
                            // The Name column is handled here and then, without a continue, goes
                            // on through the relationship checks and the generic conversion, which
                            // assigns the whole cell text to the matched property.
                            if (columnName.Equals("Name", StringComparison.OrdinalIgnoreCase))
                            {
                                // A Name cell may list several names separated by ";". Each one is
                                // length-checked and recorded.
                                List<string> itemNames = GenericExtensions.ParseSeparatedValuesToList<string>(row[columnName].ToString(), ";");
                                itemNames.ForEach(itemName =>
                                {
                                    // Names longer than 200 characters are logged but still
                                    // recorded below.
                                    if (itemName.Length > 200)
                                        sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_NAME_TOO_LONG, itemName, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);

                                    string importTypeName;
                                    // The sheet's table name chooses the import type the names
                                    // belong to; each type has both a "new" sheet name and a plain
                                    // one.
                                    switch (sheetClosure.sheet.TableName)
                                    {
                                        case CASE_NEW_COMPONENTS:
                                        case CASE_COMPONENT:
                                            importTypeName = FullTypeName_ImportComponent;
                                            break;
                                        case CASE_NEW_COMPONENT_ACTIVITIES:
                                        case CASE_COMPONENT_ACTIVITY:
                                            importTypeName = FullTypeName_ImportProcess;
                                            break;
                                        case CASE_NEW_OBJECTIVES:
                                        case CASE_OBJECTIVE:
                                            importTypeName = FullTypeName_ImportObjective;
                                            break;
                                        case CASE_NEW_REQUIREMENTS:
                                        case CASE_REQUIREMENT:
                                            importTypeName = FullTypeName_ImportRequirement;
                                            break;
                                        case CASE_NEW_RISKS:
                                        case CASE_RISK:
                                            importTypeName = FullTypeName_ImportRisk;
                                            break;
                                        case CASE_NEW_RESPONSES:
                                        case CASE_RESPONSE:
                                            importTypeName = FullTypeName_ImportResponse;
                                            break;
                                        case CASE_NEW_TESTS:
                                        case CASE_TEST:
                                            importTypeName = FullTypeName_ImportTest;
                                            break;
                                        default:
                                            // On an unrecognised sheet the name is length-checked
                                            // but not recorded, because the return leaves only
                                            // this lambda call.
                                            return;
                                    }

                                    // _importItemNames keeps one name list per import type across
                                    // all sheets and rows. AddDistinct merges in this name. These
                                    // lists are what later relationship checks consult.
                                    if (sheetClosure.importClosure.importFileService._importItemNames.ContainsKey(importTypeName))
                                        sheetClosure.importClosure.importFileService._importItemNames[importTypeName] = GenericExtensions.AddDistinct<string>(sheetClosure.importClosure.importFileService._importItemNames[importTypeName], itemName);
                                    else
                                        sheetClosure.importClosure.importFileService._importItemNames.Add(importTypeName, new List<string>
                                        {
                                            itemName
                                        });
                                });
                            }

                            // Each sheet validates its own name column and those of every level above it.
                            int relationshipDepth;
                            // Depth runs from 1 for components to 7 for tests, and 0 for any other
                            // sheet. Every block whose threshold is at or below the depth runs, so
                            // a risk sheet at depth 5 checks the risk, requirement, objective,
                            // component activity and component columns.
                            switch (sheetClosure.sheet.TableName)
                            {
                                case CASE_NEW_TESTS:
                                case CASE_TEST:
                                    relationshipDepth = 7;
                                    break;
                                case CASE_NEW_RESPONSES:
                                case CASE_RESPONSE:
                                    relationshipDepth = 6;
                                    break;
                                case CASE_NEW_RISKS:
                                case CASE_RISK:
                                    relationshipDepth = 5;
                                    break;
                                case CASE_NEW_REQUIREMENTS:
                                case CASE_REQUIREMENT:
                                    relationshipDepth = 4;
                                    break;
                                case CASE_NEW_OBJECTIVES:
                                case CASE_OBJECTIVE:
                                    relationshipDepth = 3;
                                    break;
                                case CASE_NEW_COMPONENT_ACTIVITIES:
                                case CASE_COMPONENT_ACTIVITY:
                                    relationshipDepth = 2;
                                    break;
                                case CASE_NEW_COMPONENTS:
                                case CASE_COMPONENT:
                                    relationshipDepth = 1;
                                    break;
                                default:
                                    relationshipDepth = 0;
                                    break;
                            }

                            if (relationshipDepth >= 7)
                            {
                                // Contains also matches "Related Test Names". Each name in a
                                // non-empty cell must already be recorded in _importItemNames or
                                // exist in _existingItems under the test type, compared
                                // case-sensitively.
                                if (columnName.Contains("Test Name", StringComparison.OrdinalIgnoreCase) & hasValue)
                                {
                                    List<string> testNames = GenericExtensions.ParseSeparatedValuesToList<object>(row[columnName], ";");
                                    foreach (string itemName in testNames)
                                    {
                                        // Indexing _importItemNames by FullTypeName_ImportTest
                                        // assumes an entry for that type was already added by a
                                        // Name cell on a test sheet.
                                        if (!sheetClosure.importClosure.importFileService._importItemNames[FullTypeName_ImportTest].Contains(itemName) && !sheetClosure.importClosure.importFileService._existingItems[FullTypeName_ImportTest].Any(x => x.Name.Equals(itemName)))
                                            sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_FAILED_RELATIONSHIP_MAPPING, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                    }
                                }

                                // A "Related Test Names" column is written to the property whose
                                // name equals "TestName" once whitespace is removed.
                                // FirstOrDefault leaves property null if there is none, and the
                                // column is then skipped.
                                if (columnName.Contains("Related Test Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Test Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            if (relationshipDepth >= 6)
                            {
                                // Any header containing "Response Name" that has a value is passed
                                // to ValidateNameRelationship with the response type key.
                                if (columnName.Contains("Response Name", StringComparison.OrdinalIgnoreCase) & hasValue)
                                    sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportResponse, sheetClosure.sheet, rowIndex);
                                // Only the exact header "Response Name" is limited to one name. A
                                // ";" in it is logged, while "Related Response Names" may list
                                // several.
                                if (columnName.Equals("Response Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                // Relationship list columns are redirected to the singular
                                // "...Name" property, so the generic conversion stores the raw
                                // ";"-separated text there.
                                if (columnName.Contains("Related Response Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Response Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            if (relationshipDepth >= 5)
                            {
                                // The hasValue check is nested here rather than combined, with the
                                // same effect as the other depths: empty cells are not validated.
                                if (columnName.Contains("Risk Name", StringComparison.OrdinalIgnoreCase))
                                    if (hasValue)
                                        sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportRisk, sheetClosure.sheet, rowIndex);
                                if (columnName.Equals("Risk Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                if (columnName.Contains("Related Risk Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Risk Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            // Requirement name columns follow the same pattern: validate when
                            // there is a value, allow one name in the exact header, and redirect
                            // the related list.
                            if (relationshipDepth >= 4)
                            {
                                if (columnName.Contains("Requirement Name", StringComparison.OrdinalIgnoreCase) & hasValue)
                                    sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportRequirement, sheetClosure.sheet, rowIndex);
                                if (columnName.Equals("Requirement Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                if (columnName.Contains("Related Requirement Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Requirement Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            // Objective name columns follow the same pattern at depth 3 and above.
                            if (relationshipDepth >= 3)
                            {
                                if (columnName.Contains("Objective Name", StringComparison.OrdinalIgnoreCase) & hasValue)
                                    sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportObjective, sheetClosure.sheet, rowIndex);
                                if (columnName.Equals("Objective Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                if (columnName.Contains("Related Objective Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Objective Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            if (relationshipDepth >= 2)
                            {
                                // Component activity names are validated against the process type
                                // key, FullTypeName_ImportProcess.
                                if (columnName.Contains("Component Activity Name", StringComparison.OrdinalIgnoreCase) & hasValue)
                                    sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportProcess, sheetClosure.sheet, rowIndex);
                                if (columnName.Equals("Component Activity Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                // The related component activity list is stored on the property
                                // matching "ProcessName", not "ComponentActivityName".
                                if (columnName.Contains("Related Component Activity Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Process Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            if (relationshipDepth >= 1)
                            {
                                // "Component Name" does not occur inside "Component Activity
                                // Name", so the activity columns are not also checked against
                                // components here.
                                if (columnName.Contains("Component Name", StringComparison.OrdinalIgnoreCase))
                                    if (hasValue)
                                        sheetClosure.importClosure.importFileService.ValidateNameRelationship(row, columnName, FullTypeName_ImportComponent, sheetClosure.sheet, rowIndex);
                                if (columnName.Equals("Component Name", StringComparison.OrdinalIgnoreCase) && row[columnName].ToString().Contains(';'))
                                    sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                                if (columnName.Contains("Related Component Names", StringComparison.OrdinalIgnoreCase))
                                    property = properties.FirstOrDefault(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals(GenericExtensions.RemoveAllWhitespace<string>("Component Name"), StringComparison.OrdinalIgnoreCase));
                            }

                            // These question-style headers cannot match a property by the
                            // whitespace rule at the start, so each is mapped to a fixed property.
                            // First throws if the item type lacks it, so these headers may only
                            // appear on sheets whose items have the target.
                            if (columnName.Equals("Rationale for risk assessment", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("AssessmentRationale", StringComparison.OrdinalIgnoreCase));
                            if (columnName.Equals("Why was risk identified?", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("IdentificationReason", StringComparison.OrdinalIgnoreCase));
                            // Risk and response deactivation questions both write to a property
                            // named DeactivationReason on their own item types.
                            if (columnName.Equals("Why was risk deactivated?", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("DeactivationReason", StringComparison.OrdinalIgnoreCase));
                            if (columnName.Equals("Information produced by an IT system used in the response", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("InformationProducedBySystem", StringComparison.OrdinalIgnoreCase));
                            if (columnName.Equals("IT systems producing the information", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("InformationSystem", StringComparison.OrdinalIgnoreCase));
                            if (columnName.Equals("Why was response implemented?", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("ImplementationReason", StringComparison.OrdinalIgnoreCase));
                            if (columnName.Equals("Why was response deactivated?", StringComparison.OrdinalIgnoreCase))
                                property = properties.First(info => GenericExtensions.RemoveAllWhitespace<string>(info.Name).Equals("DeactivationReason", StringComparison.OrdinalIgnoreCase));
                            // Any header still without a target property is ignored without a
                            // message.
                            if (GenericExtensions.IsNull<PropertyInfo>(property))
                            {
                                continue;
                            }

                            try
                            {
                                // Convert.ChangeType covers plain text, numbers and the bools
                                // written by the boolean block. Any conversion failure is caught
                                // so the row continues.
                                property.SetValue(importItem, Convert.ChangeType(row[columnName], property.PropertyType));
                            }
                            catch (Exception ex)
                            {
                                // The exception goes to Trace, and the anomaly log gets a
                                // data-type message naming the sheet, header and row.
                                Trace.WriteLine(ex);
                                sheetClosure.importClosure.importFileService._importValidationAnomalyLog.Add((string)sheetClosure.importClosure.importFileService._localizer[TEXT_INVALID_DATA_TYPE, sheetClosure.sheet.TableName, columnName, rowIndex + 1]);
                            }

                            // ValidateCellData runs whether or not the conversion succeeded, so
                            // after a failure it sees the property's previous value.
                            sheetClosure.importClosure.importFileService.ValidateCellData(importItem, property, sheetClosure.sheet, columnName, rowIndex);
                        }
                    }
                }

                // The item is returned even when messages were logged for this row; callers decide
                // from _importValidationAnomalyLog whether the import may go ahead.
                return importItem;
            }
        }
    }
}
