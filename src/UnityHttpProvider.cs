/*
 * Carries out HTTP calls for the online client through Unity's WWW class. Each call runs as a
 * coroutine on this singleton and reports back through a success or failure callback. Every verb
 * is sent with a body, so WWW posts it and the intended method rides in an override header;
 * multipart uploads build a form instead. HandleWWWResult sorts results using the WWW error, the
 * response status line and a custom error-status header.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using online.client.bootstrap;
using UnityEngine;

public class UnityHttpProvider : Singleton<UnityHttpProvider>, IHttpProvider
{
	public const string ContentTypeHeader = "Content-Type";
	public const string MethodOverrideHeader = "X-Http-Method-Override";

	public void Get(string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
	{
		StartCoroutine(NewWWWGet(url, headers, contentType, onSucccess, onFailure));
	}

	public void Post(string url, NameValueCollection headers, string contentType, string postBody, OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
	{
		StartCoroutine(NewWWWPost(url, headers, contentType, postBody, onSucccess, onFailure));
	}

	public void Delete(string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
	{
		// DELETE, like GET, is sent with a "{}" body.
		StartCoroutine(NewWWW("DELETE", url, headers, contentType, onSucccess, onFailure, "{}"));
	}

	public void PostMultipartFormData(string url, NameValueCollection headers, NameValueCollection formData, MultipartFileUpload[] fileUploads, 
                                      OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
    {
		StartCoroutine(NewMultipartFormDataWWW(url, headers, formData, fileUploads, onSucccess, onFailure));
    }

	IEnumerator NewWWWGet(string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
	{
		return NewWWW("GET", url, headers, contentType, onSucccess, onFailure, "{}");
	}

	IEnumerator NewWWWPost(string url, NameValueCollection headers, string contentType, string postBody, OnHttpCallSuccess onSucccess, OnHttpCallFailure onFailure)
	{
		return NewWWW("POST", url, headers, contentType, onSucccess, onFailure, postBody);
	}

	IEnumerator NewWWW(string method, string url, NameValueCollection headers, string contentType, OnHttpCallSuccess onSuccess, OnHttpCallFailure onFailure, string wwwBody)
	{
        // Caller header names are copied with ordinal comparison; a null value becomes empty and a
        // null name is dropped. A caller header with the same name as one of the three added below
        // makes Add throw.
        var wwwHeaders = new Dictionary<string, string>(StringComparer.Ordinal);
		if (headers != null)
		{
	        foreach (string name in headers) 
    		{
	        	string value = headers[name];
    	    	if (value == null)
        	    	value = string.Empty;
	            
	    		if(name != null)
	    			wwwHeaders.Add(name, value);	            
            }
		}
		
		wwwHeaders.Add("X-Http-Errors-Mute", "true");  // Suppress Unity from logging non-200 HTTP responses as actual errors
		wwwHeaders.Add(MethodOverrideHeader, method);  // Unity doesn't support these method types directly
		wwwHeaders.Add(ContentTypeHeader, contentType);

		WWW www;
		// Every caller here passes a body, so the request always carries data; a null body would
		// still send "{}".
		if (wwwBody == null)
		{
			www = new WWW(url, System.Text.Encoding.UTF8.GetBytes("{}"), wwwHeaders);
		}
		else
		{
			byte[] wwwBodyBytes = System.Text.Encoding.UTF8.GetBytes(wwwBody);
			www = new WWW(url, wwwBodyBytes, wwwHeaders);
		}

		// Yields until the request finishes, then hands the result to the callbacks from the
		// coroutine.
		yield return www;
		HandleWWWResult(www, onSuccess, onFailure);
	}
	
	IEnumerator NewMultipartFormDataWWW(string url, NameValueCollection headers, NameValueCollection formData, 
	                                    MultipartFileUpload[] fileUploads, OnHttpCallSuccess onSuccess, OnHttpCallFailure onFailure)
	{
		var wwwForm = new WWWForm();
		
        var callerHeaders = new Dictionary<string, string>();
        foreach (string name in headers) 
		{
			callerHeaders.Add(name, headers[name]);
		}
		
        foreach (string name in formData) 
		{
			wwwForm.AddField(name, formData[name]);
		}
		
		foreach(MultipartFileUpload upload in fileUploads)
		{
		    wwwForm.AddBinaryData(upload.FormDataName, upload.Bytes, upload.Filename);
		}
		
		// Caller headers are added on top of the form's own headers; a name already there makes
		// Add throw.
		var formHeaders = wwwForm.headers;
		foreach (KeyValuePair<string, string> pair in callerHeaders)
			formHeaders.Add(pair.Key, pair.Value);
		WWW www = new WWW(url, wwwForm.data, formHeaders);
				
		yield return www;
		HandleWWWResult(www, onSuccess, onFailure);
	}

	static void HandleWWWResult(WWW www, OnHttpCallSuccess onHttpCallSuccess, OnHttpCallFailure onHttpCallFailure)
	{
		int status = GetHttpStatus(www);
		
		// No WWW error means a response arrived, but it still fails when the custom error-status
		// header holds a nonzero code, which is passed along with the body.
		if (string.IsNullOrEmpty(www.error))
		{
			int customXHttpErrorStatus = GetCustomXHttpErrorStatus(www);
			if(customXHttpErrorStatus == 0)
				onHttpCallSuccess(status, www.text);
			else
				onHttpCallFailure(customXHttpErrorStatus, www.text);
		}
		else if (status > 0)
		{
			// An error with a parsed status reports that status and no body; with no status at
			// all, -100 is reported after logging the URL.
			onHttpCallFailure(status, null);
		}
		else
		{
		  	Debug.LogError("Unknown Unity error invoking url:[" + www.url +"] - " + www.error);
			onHttpCallFailure(-100, null);
		}
	}

	// not a public method for code reuse
    static int GetHttpStatus(WWW www)
	{
	    string strResult = string.Empty;
	    
        // A status line such as "HTTP/1.1 404 Not Found" splits on spaces and its second part
        // gives 404; without the STATUS header the result is 0.
        if(www.responseHeaders.TryGetValue("STATUS", out strResult))
			return Convert.ToInt32(strResult.Split(' ')[1]);
			
		return 0;
	
	}

	static int GetCustomXHttpErrorStatus(WWW www)
	{
	    // The key is looked up upper-cased; a missing header gives 0, which HandleWWWResult treats
	    // as success.
	    string statusKey = "X-Http-Error-Status".ToUpper();
	    string strResult = string.Empty;

        if(www.responseHeaders.TryGetValue(statusKey, out strResult))
	        {
                Debug.Log("Found custom XHttpErrorStatusHeader header with value: " + strResult);
		        return Convert.ToInt32(strResult);
	        }
			
		return 0;
	}
}
